/*
 * Plays story steps in a coroutine, one at a time: text through DialogueManager, then a command,
 * then a wait for a StoryEventManager event. The only state carried between steps is the last
 * choice step, whose answer is stored on the step object itself. Each StartStory call starts its
 * own coroutine, so two stories started together run side by side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

/// <summary>
/// 剧情执行器（常驻单例）：按顺序播放剧情步骤。每步依次处理：
/// text（有 speakerId 为角色对白，无则为系统消息；type 为 "choice" 时是是/否提问，choices 为两个按钮的 key），
/// command + param（见 RunCommand），waitEvent（等 StoryEventManager 发出同名事件，从本步开始时就监听）。
/// 文本等对话框空闲后才显示，被别的对话顶掉则之后再显示。
/// type 为 "yes"/"no" 的步骤只在上一个选项的结果相符时执行。文本与选项 key 取自 Stories 表。
/// </summary>
public class StoryExecutor : PersistentSingleton<StoryExecutor>
{
    public void StartStory(List<StoryStep> steps)
    {
        if (steps == null || steps.Count == 0) return;
        StartCoroutine(RunSteps(steps));
    }

    /// <summary>
    /// Looks up the Stories string table for both step text and the choice button labels.
    /// </summary>
    private static string L(string key) => LocalizationSettings.StringDatabase.GetLocalizedString("Stories", key);

    private IEnumerator RunSteps(List<StoryStep> steps)
    {
        // Stays null until a choice step runs, so yes/no steps before any choice are skipped.
        StoryStep lastChoice = null;
        foreach (StoryStep step in steps)
        {
            // Example: if the last choice was answered false, a "yes" step is skipped and a "no"
            // step runs. Any number of yes/no steps can follow one choice, because lastChoice
            // holds until the next choice.
            if ((step.type == "yes" || step.type == "no") && (lastChoice == null || lastChoice.choiceResult != (step.type == "yes")))
                continue;

            // 从本步开始就监听 waitEvent，文本还在显示时发生的事件也不会错过
            bool fired = false;
            // Uses |= so that once the awaited name arrives, later events with other names cannot
            // clear the flag.
            Action<string> onEvent = e => fired |= e == step.waitEvent;
            if (!string.IsNullOrEmpty(step.waitEvent))
                StoryEventManager.Instance.OnEvent += onEvent;

            if (!string.IsNullOrEmpty(step.text))
            {
                bool done = false;
                // Localized once, so a line that was pushed aside is shown again with the same
                // text.
                string line = L(step.text);
                // 等对话框空闲再显示：不盖住已打开的对话，也不被同一帧里随后打开的对话顶掉；
                // 显示后被别处的对话顶掉（如进入市场时的行情提示），就等它结束再显示一次
                while (!done)
                {
                    yield return null;
                    yield return new WaitUntil(() => !DialogueManager.Instance.dialoguePanel.activeSelf);
                    if (step.type == "choice")
                    {
                        // Set before the answer so that later yes/no steps refer to this choice;
                        // choiceResult is filled in only by a button callback.
                        lastChoice = step;
                        // choices needs at least two keys. The first button sets choiceResult to
                        // true and the second to false.
                        DialogueManager.Instance.ShowSystemChoiceWithCustomButtonText(line, L(step.choices[0]), L(step.choices[1]),
                            () => { step.choiceResult = true; done = true; },
                            () => { step.choiceResult = false; done = true; });
                    }
                    else if (string.IsNullOrEmpty(step.speakerId))
                        DialogueManager.Instance.ShowSystemMessage(line, () => done = true);
                    else
                        DialogueManager.Instance.ShowDialogueBySpeakerIds(
                            new List<(string, string)> { (step.speakerId, line) }, () => done = true);
                    // Stops waiting when the callback fires, or when the panel text is no longer
                    // the start of our line, which means another dialogue replaced it. The loop
                    // then waits for the panel to close and shows the line again. A panel showing
                    // only the beginning of the line, or nothing, still counts as ours.
                    yield return new WaitUntil(() => done || !line.StartsWith(DialogueManager.Instance.dialogueText.text));
                }
            }

            // Runs only after the text is dismissed or answered, so a command such as LoadScene
            // follows the player's reading.
            if (!string.IsNullOrEmpty(step.command))
                RunCommand(step.command, step.param);

            if (!string.IsNullOrEmpty(step.waitEvent))
            {
                // Passes on the first check if the event already came while the text was showing.
                yield return new WaitUntil(() => fired);
                StoryEventManager.Instance.OnEvent -= onEvent;
            }
        }
    }

    /// <summary>
    /// 剧情文件用到的命令；param 为目标 id、场景名、道具 key、金额，或以逗号分隔的多个值。
    /// </summary>
    private void RunCommand(string command, string param)
    {
        // Unknown commands only log a warning, and the story goes on.
        switch (command)
        {
            case "SetCurrentGoal": GoalManager.Instance.SetCurrentGoal(param); break;
            case "CompleteGoal": GoalManager.Instance.CompleteGoal(param); break;
            case "LoadScene": SceneManager.LoadScene(param); break;
            case "AddItem": GameManager.Instance.AddItem(param, 1); break;
            // param must be an integer; int.Parse throws otherwise, and an exception inside the
            // coroutine ends the rest of the story.
            case "AddMoney": GameManager.Instance.money += int.Parse(param); break;
            // Only the exact lowercase "true" turns tutorial mode on; "True" turns it off. Without
            // a PortSceneManager in the scene, nothing happens.
            case "SetPortTutorialMode": FindObjectOfType<PortSceneManager>()?.SetPortTutorialMode(param == "true"); break;
            case "SetPortRequiredButton": FindObjectOfType<PortSceneManager>()?.SetPortRequiredButton(param); break;
            case "SetMarketRestriction":
                // 空 param 解除限制；否则只允许列出的商品
                GameManager.Instance.marketItemRestrictionActive = !string.IsNullOrEmpty(param);
                // Split does not trim, so "a, b" allows "a" and " b" with a leading space.
                GameManager.Instance.marketAllowedItems = string.IsNullOrEmpty(param) ? new List<string>() : param.Split(',').ToList();
                break;
            default: Debug.LogWarning($"[StoryExecutor] 未知命令 {command}({param})"); break;
        }
    }
}
