/*
 * Stores goals by id and tracks one current goal, one long-term goal and the ids already achieved.
 * CompleteGoal records an id once and runs its onComplete, which sets up the next goal.
 * CheckGoalsForScene completes the current or long-term goal when the scene matches and its
 * condition holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 一个章节目标：onComplete 负责设置下一个目标（见 GoalRegistry）。
/// </summary>
public class Goal
{
    public string id;
    public Func<string> descriptionFunc;
    public string prerequisiteGoalId;
    public string[] checkScenes;          // "*" 表示任何场景
    public Func<bool> condition;          // 为空时只能由 CompleteGoal 显式完成
    public Action onComplete;
}

/// <summary>
/// 目标管理器（常驻单例）：当前目标、长期目标与已完成目标；场景加载时检查条件。
/// </summary>
public class GoalManager : PersistentSingleton<GoalManager>
{
    public string currentGoalId;
    public string longTermGoalId;
    public List<string> achievedGoals = new List<string>();

    private Dictionary<string, Goal> goals = new Dictionary<string, Goal>();

    /// <summary>
    /// Registering the same id again replaces the earlier Goal.
    /// </summary>
    public void RegisterGoal(Goal goal) => goals[goal.id] = goal;

    public void SetCurrentGoal(string goalId) => currentGoalId = goalId;

    public string GetCurrentGoalId() => currentGoalId;

    public bool IsCurrentGoal(string goalId) => currentGoalId == goalId;

    public void SetLongTermGoal(string goalId) => longTermGoalId = goalId;

    /// <summary>
    /// 每个目标只完成一次；未注册的 id 被忽略。
    /// </summary>
    public void CompleteGoal(string goalId)
    {
        // Unregistered or already achieved ids return early. The id is recorded before onComplete
        // runs, so a nested completion of the same id is ignored.
        if (!goals.TryGetValue(goalId, out Goal goal) || achievedGoals.Contains(goalId)) return;
        achievedGoals.Add(goalId);
        goal.onComplete?.Invoke();
    }

    /// <summary>
    /// 检查当前目标与长期目标（如 FindChina）：checkScenes 含该场景或 "*"，且条件成立即完成；无条件的目标不在此完成。
    /// </summary>
    public void CheckGoalsForScene(string sceneName)
    {
        // Only these two ids are checked. If both are the same id, the achieved check stops a
        // second completion.
        foreach (string goalId in new[] { currentGoalId, longTermGoalId })
        {
            if (goalId == null || !goals.TryGetValue(goalId, out Goal goal) || goal.condition == null) continue;
            // A null checkScenes never matches.
            bool sceneMatches = goal.checkScenes != null && Array.Exists(goal.checkScenes, s => s == "*" || s == sceneName);
            if (sceneMatches && goal.condition()) CompleteGoal(goalId);
        }
    }
}
