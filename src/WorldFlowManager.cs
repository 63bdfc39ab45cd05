/// <summary>
/// 航海时间流（跨场景常驻）：海上天数、补给、理智衰减与暴乱；战斗与剧情期间冻结，部分剧情锁定理智衰减。
/// </summary>
public class WorldFlowManager : PersistentSingleton<WorldFlowManager>
{
    private bool frozen;
    private bool sanDecayLocked;

    public void FreezeAll() => frozen = true;

    public void ResumeAll() => frozen = false;

    public void LockSanDecay(bool locked) => sanDecayLocked = locked;
}
