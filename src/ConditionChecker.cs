/// <summary>
/// 海上事件出现条件的检查器。空条件总是成立；其他条件格式由 Area C 定义。
/// </summary>
public class ConditionChecker
{
    public static readonly ConditionChecker Instance = new ConditionChecker();

    public bool CheckCondition(string condition) => string.IsNullOrEmpty(condition);
}
