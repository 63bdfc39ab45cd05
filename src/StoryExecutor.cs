using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 剧情执行器（常驻单例）：逐步播放剧情步骤（对白、等待事件）。命令与选项由 Area C 完善。
/// </summary>
public class StoryExecutor : PersistentSingleton<StoryExecutor>
{
    public void StartStory(List<StoryStep> steps)
    {
        if (steps == null || steps.Count == 0) return;
        StartCoroutine(RunSteps(steps));
    }

    private IEnumerator RunSteps(List<StoryStep> steps)
    {
        foreach (StoryStep step in steps)
        {
            if (!string.IsNullOrEmpty(step.text))
            {
                bool done = false;
                DialogueManager.Instance.ShowDialogueBySpeakerIds(
                    new List<(string, string)> { (step.speakerId, step.text) }, () => done = true);
                yield return new WaitUntil(() => done);
            }

            if (!string.IsNullOrEmpty(step.command))
                Debug.Log($"[StoryExecutor] 命令 {step.command}({step.param}) 尚未实现");

            if (!string.IsNullOrEmpty(step.waitEvent))
            {
                bool fired = false;
                Action<string> onEvent = e => fired |= e == step.waitEvent;
                StoryEventManager.Instance.OnEvent += onEvent;
                yield return new WaitUntil(() => fired);
                StoryEventManager.Instance.OnEvent -= onEvent;
            }
        }
    }
}
