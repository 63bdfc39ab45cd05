using UnityEngine;

/// <summary>
/// 航海日志页（列出 GameManager.eventLogs）；ItemCard 以它是否存在判断日志页已打开。页面内容由 Area G 完善。
/// </summary>
public class LogPageManager : MonoBehaviour
{
}
