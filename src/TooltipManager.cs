/// <summary>
/// 全局悬浮提示（常驻单例），由 BootLoader 从预制体生成。
/// </summary>
public class TooltipManager : PersistentSingleton<TooltipManager>
{
}
