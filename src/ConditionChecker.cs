/*
 * Evaluates one appearance condition string against the current chapter or the current goal id.
 */
using System;

/// <summary>
/// 海上事件出现条件的检查器。格式：空串总是成立；"Chapter:2" 当前章节为 2；"Goal:ExploreAtlanticIslands"
/// 当前目标为该 id。
/// </summary>
public class ConditionChecker
{
    public static readonly ConditionChecker Instance = new ConditionChecker();

    public bool CheckCondition(string condition)
    {
        if (string.IsNullOrEmpty(condition)) return true;
        // Splits at the first colon only, so the value after it may itself contain colons.
        string[] kv = condition.Split(':', 2);
        switch (kv[0])
        {
            // Compares as text: a current chapter index of 1 matches "Chapter:1".
            case "Chapter": return GameManager.Instance.currentChapterIndex.ToString() == kv[1];
            case "Goal": return GoalManager.Instance.GetCurrentGoalId() == kv[1];
            // Any prefix other than Chapter or Goal throws, rather than counting as false.
            default: throw new ArgumentException("Unknown condition: " + condition);
        }
    }
}
