/// <summary>
/// 系统界面根（常驻单例）：其预制体包含角色、船队、货舱等页面。
/// </summary>
public class SystemUIManager : PersistentSingleton<SystemUIManager>
{
}
