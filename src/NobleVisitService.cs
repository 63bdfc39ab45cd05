/*
 * Runs a visit to a noble as a coroutine on a scene-persistent singleton. Visit looks up a handler
 * by noble id, or falls back to a generic one, and RunHandler wraps it. Each handler reports
 * through a callback whether the visit did anything. If the handler reports false, RunHandler
 * shows that noble's registered default message, or a generic text, and waits for it to be
 * dismissed. After that the story event "VisitNoble_" plus the id is triggered. Handlers and
 * default messages are registered in Awake, and some of them depend on the chapter index read at
 * that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class NobleVisitService : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject and leaves
    /// this unchanged.
    /// </summary>
    public static NobleVisitService Instance;

    /// <summary>
    /// Maps a noble id to a coroutine factory that takes the noble and a callback for "did
    /// something". Keys ignore case, so "lawrence" finds the "Lawrence" handler.
    /// </summary>
    private readonly Dictionary<string, Func<NobleData, Action<bool>, IEnumerator>> handlers =
        new Dictionary<string, Func<NobleData, Action<bool>, IEnumerator>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Text that RunHandler shows for a noble whose handler reported false. Lookup ignores case, as
    /// with the handlers.
    /// </summary>
    private readonly Dictionary<string, string> defaultMessages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private void Awake()
    {
        // Duplicates return before registering anything, so only the surviving instance holds
        // handlers.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Registered in every chapter.
        RegisterHandler("IbrahimRihli", HandleIbrahimRihli);
        RegisterHandler("PierreGiraud", HandlePierreGiraud);

        // Unity's object-to-bool test treats a missing or destroyed GameManager as false, and the
        // chapter then defaults to 1. The chapter is read only here, so this handler set reflects
        // the chapter when this instance woke.
        int chapterIndex = GameManager.Instance ? GameManager.Instance.currentChapterIndex : 1;
        
        if (chapterIndex == 1)
        {
            RegisterHandler("Lawrence", HandleLawrence);
            RegisterHandler("PrinceHenry", HandlePrinceHenry);
            RegisterHandler("AlfonsoV", HandleAlfonsoV);

            // Localized once, here, so the message is in whatever locale is active at Awake.
            RegisterDefaultMessage(
                "PrinceHenry",
                LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PrinceHenry_Busy")
            );
        }
    }

    /// <summary>
    /// Null or empty ids are ignored. A repeated id overwrites the earlier message.
    /// </summary>
    public void RegisterDefaultMessage(string nobleId, string message)
    {
        if (string.IsNullOrEmpty(nobleId))
        {
            return;
        }

        defaultMessages[nobleId] = message;
    }


    /// <summary>
    /// A repeated id replaces the earlier handler. A null id makes the dictionary throw
    /// ArgumentNullException.
    /// </summary>
    public void RegisterHandler(string nobleId, Func<NobleData, Action<bool>, IEnumerator> handler)
    {
        handlers[nobleId] = handler;
    }

    public void Visit(NobleData noble)
    {
        if (noble == null)
        {
            Debug.LogWarning("[NobleVisitService] Visit called with null noble");
            return;
        }

        // Visit returns at once and the handler runs over later frames as a coroutine.
        if (handlers.TryGetValue(noble.nobleId, out var handler))
        {
            StartCoroutine(RunHandler(handler, noble));
        }
        else
        {
            // DefaultHandler always reports true, so nobles without their own handler never get
            // the fallback message.
            StartCoroutine(RunHandler(DefaultHandler, noble));
        }
    }

    public void VisitById(string nobleId)
    {
        // Resources/Data/Nobles/<nobleId>
        if (string.IsNullOrEmpty(nobleId))
        {
            Debug.LogWarning("[NobleVisitService] VisitById missing id");
            return;
        }

        string resourcePath = $"Data/Nobles/{nobleId}";
        // Resources.Load returns null when no NobleData asset exists at that path, and that case
        // is logged below.
        NobleData data = Resources.Load<NobleData>(resourcePath);
        if (data == null)
        {
            Debug.LogWarning($"[NobleVisitService] 无法找到 NobleData: {nobleId} 路径: {resourcePath}");
            return;
        }

        Visit(data);
    }

    /// <summary>
    /// didSomething starts false, so a handler that never invokes the callback counts as having
    /// done nothing. Waiting on the nested coroutine keeps the fallback message and the event after
    /// the handler's own dialogues.
    /// </summary>
    private IEnumerator RunHandler(Func<NobleData, Action<bool>, IEnumerator> handler, NobleData noble)
    {
        bool didSomething = false;

        // The lambda writes the captured local, and the last value reported wins.
        yield return StartCoroutine(handler(noble, result => didSomething = result));

        if (!didSomething)
        {
            bool finished = false;

            string msg =
                defaultMessages.ContainsKey(noble.nobleId)
                    ? defaultMessages[noble.nobleId]
                    : LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_NoNeed");

            // The completion callback flips the flag, and WaitUntil checks it each frame until the
            // message is closed.
            DialogueManager.Instance.ShowSystemMessage(
                msg,
                () => finished = true
            );

            yield return new WaitUntil(() => finished);
        }

        // Fired whether or not the handler did something, and only after any fallback message has
        // been dismissed.
        StoryEventManager.Instance.TriggerEvent($"VisitNoble_{noble.nobleId}");
    }

    /// <summary>
    /// Shows the "Visit_Visited" text with the noble's localized name as the format argument. It
    /// waits for dismissal, then reports true.
    /// </summary>
    private IEnumerator DefaultHandler(NobleData noble, Action<bool> didSomething)
    {
        bool finished = false;

        DialogueManager.Instance.ShowSystemMessage(
            string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_Visited"), noble.nobleName.GetLocalizedString()),
            () => finished = true
        );

        yield return new WaitUntil(() => finished);
        didSomething?.Invoke(true);
    }

    /// <summary>
    /// Starts each story whose goal is current, and does not wait for a story to finish. If both
    /// goals were current, both stories would be started in order. It reports false when neither
    /// goal matches, which leads to the fallback message.
    /// </summary>
    private IEnumerator HandleLawrence(NobleData noble, Action<bool> didSomething)
    {
        bool hasDone = false;

        // The chapter's folder tells StoryDatabase where to load story steps from.
        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];

        if (GoalManager.Instance.IsCurrentGoal("MeetLawrence1"))
        {
            var steps = StoryDatabase.GetStory("meet_lawrence1", meta.chapterFolder);
            StoryExecutor.Instance.StartStory(steps);
            hasDone = true;
        }

        if (GoalManager.Instance.IsCurrentGoal("MeetLawrence2"))
        {
            var steps = StoryDatabase.GetStory("meet_lawrence2", meta.chapterFolder);
            StoryExecutor.Instance.StartStory(steps);
            hasDone = true;
        }

        didSomething?.Invoke(hasDone);
        yield break;
    }

    private IEnumerator HandlePrinceHenry(NobleData noble, Action<bool> didSomething)
    {
        bool hasDone = false;

        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];

        // Captures hasDone and meta. Each call checks its goal on its own, so every matching goal
        // starts its story.
        void TryStory(string goalId, string storyId)
        {
            if (GoalManager.Instance.IsCurrentGoal(goalId))
            {
                var steps = StoryDatabase.GetStory(storyId, meta.chapterFolder);
                StoryExecutor.Instance.StartStory(steps);
                hasDone = true;
            }
        }

        // Goal id and story id pairs. The second Cape Bojador goal uses the
        // "report_cross_cape_bojador" story.
        TryStory("ReportCapeBojador1", "report_cape_bojador");
        TryStory("ReportAzores", "report_azores");
        TryStory("ReportCapeBojador2", "report_cross_cape_bojador");
        TryStory("ReportArguin", "report_arguin");
        TryStory("ReportSierraLeone", "report_sierra_leone");
        TryStory("ReportCapeVerde", "report_cape_verde");

        didSomething?.Invoke(hasDone);
        yield break;
    }

    /// <summary>
    /// Same pattern as the Prince Henry handler, with two report goals.
    /// </summary>
    private IEnumerator HandleAlfonsoV(NobleData noble, Action<bool> didSomething)
    {
        bool hasDone = false;

        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];

        void TryStory(string goalId, string storyId)
        {
            if (GoalManager.Instance.IsCurrentGoal(goalId))
            {
                var steps = StoryDatabase.GetStory(storyId, meta.chapterFolder);
                StoryExecutor.Instance.StartStory(steps);
                hasDone = true;
            }
        }

        TryStory("ReportGoldCoast", "report_gold_coast");
        TryStory("ReportCapeOfGoodHope", "report_cape_of_good_hope");

        didSomething?.Invoke(hasDone);
        yield break;
    }

    /// <summary>
    /// Sells the "SailControl" skill. If the player already owns it, only a notice is shown.
    /// Otherwise four lines of dialogue play, then a yes/no choice, then payment or refusal. Every
    /// path reports true, so the fallback message never appears for this noble.
    /// </summary>
    private IEnumerator HandleIbrahimRihli(NobleData noble, Action<bool> didSomething)
    {
        bool hasDone = false;
        // 如果已学习了技能，直接返回
        if (GameManager.Instance.HasSkill("SailControl"))
        {
            bool finished = false;
            DialogueManager.Instance.ShowSystemMessage(
                LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Learned"),
                () => finished = true
            );
            yield return new UnityEngine.WaitUntil(() => finished);
            didSomething?.Invoke(true);
            yield break;
        }

        // 角色对话
        bool dialogueFinished = false;
        var line = new List<(string, string)>
        {
            ("IbrahimRihli", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Line1")),
            ("IbrahimRihli", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Line2")),
            ("IbrahimRihli", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Line3")),
            ("IbrahimRihli", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Line4"))
        };
        DialogueManager.Instance.ShowDialogueBySpeakerIds(line, () => dialogueFinished = true, immersiveMode: true, showNameAndPortrait: true);
        yield return new UnityEngine.WaitUntil(() => dialogueFinished);

        // 询问是否支付
        bool choiceMade = false;
        bool confirmChosen = false;
        DialogueManager.Instance.ShowSystemChoiceWithCustomButtonText(
            LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Choice"),
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Yes"),
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "No"),
            () => { confirmChosen = true; choiceMade = true; },
            () => { confirmChosen = false; choiceMade = true; }
        );
        yield return new UnityEngine.WaitUntil(() => choiceMade);
        // Set once any choice is made, including "No" or too little money.
        hasDone = true;

        if (confirmChosen)
        {
            // 成功分支
            if (GameManager.Instance.money >= 500000)
            {
                // Money is deducted before the skill is granted, and both happen before the
                // success line is shown.
                GameManager.Instance.money -= 500000;
                GameManager.Instance.LearnSkill("SailControl");
                bool done = false;
                DialogueManager.Instance.ShowDialogueBySpeakerIds(
                    new List<(string, string)> {
                        ("IbrahimRihli", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Success"))
                    },
                    () => done = true,
                    immersiveMode: true,
                    showNameAndPortrait: true
                );
                yield return new UnityEngine.WaitUntil(() => done);
            }
            else
            {
                // 金额不足
                bool done = false;
                DialogueManager.Instance.ShowSystemMessage(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_NotEnoughGold"),
                    () => done = true
                );
                yield return new UnityEngine.WaitUntil(() => done);
            }
        }
        else
        {
            // 失败分支
            bool done = false;
            DialogueManager.Instance.ShowDialogueBySpeakerIds(
                new List<(string, string)> {
                    ("IbrahimRihli", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_IbrahimRihli_Refuse"))
                },
                () => done = true,
                immersiveMode: true,
                showNameAndPortrait: true
            );
            yield return new UnityEngine.WaitUntil(() => done);
        }
        didSomething?.Invoke(hasDone);
    }

    /// <summary>
    /// Same flow as the Ibrahim Rihli handler, for the "TrendPromotion" skill at a price of
    /// 2000000.
    /// </summary>
    private IEnumerator HandlePierreGiraud(NobleData noble, Action<bool> didSomething)
    {
        bool hasDone = false;
        if (GameManager.Instance.HasSkill("TrendPromotion"))
        {
            bool finished = false;
            DialogueManager.Instance.ShowSystemMessage(
                LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Learned"),
                () => finished = true
            );
            yield return new UnityEngine.WaitUntil(() => finished);
            didSomething?.Invoke(true);
            yield break;
        }

        // 角色对话
        bool dialogueFinished = false;
        var line = new List<(string, string)>
        {
            ("PierreGiraud", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Line1")),
            ("PierreGiraud", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Line2")),
            ("PierreGiraud", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Line3")),
            ("PierreGiraud", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Line4"))
        };
        DialogueManager.Instance.ShowDialogueBySpeakerIds(line, () => dialogueFinished = true, immersiveMode: true, showNameAndPortrait: true);
        yield return new UnityEngine.WaitUntil(() => dialogueFinished);

        // 询问是否支付
        bool choiceMade = false;
        bool confirmChosen = false;
        DialogueManager.Instance.ShowSystemChoiceWithCustomButtonText(
            LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Choice"),
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Yes"),
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "No"),
            () => { confirmChosen = true; choiceMade = true; },
            () => { confirmChosen = false; choiceMade = true; }
        );
        yield return new UnityEngine.WaitUntil(() => choiceMade);
        hasDone = true;

        if (confirmChosen)
        {
            // 成功分支
            if (GameManager.Instance.money >= 2000000)
            {
                GameManager.Instance.money -= 2000000;
                GameManager.Instance.LearnSkill("TrendPromotion");
                bool done = false;
                DialogueManager.Instance.ShowDialogueBySpeakerIds(
                    new List<(string, string)> {
                        ("PierreGiraud", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Success"))
                    },
                    () => done = true,
                    immersiveMode: true,
                    showNameAndPortrait: true
                );
                yield return new UnityEngine.WaitUntil(() => done);
            }
            else
            {
                // 金额不足
                bool done = false;
                DialogueManager.Instance.ShowSystemMessage(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_NotEnoughGold"),
                    () => done = true
                );
                yield return new UnityEngine.WaitUntil(() => done);
            }
        }
        else
        {
            // 失败分支
            bool done = false;
            DialogueManager.Instance.ShowDialogueBySpeakerIds(
                new List<(string, string)> {
                    ("PierreGiraud", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_PierreGiraud_Refuse"))
                },
                () => done = true,
                immersiveMode: true,
                showNameAndPortrait: true
            );
            yield return new UnityEngine.WaitUntil(() => done);
        }
        didSomething?.Invoke(hasDone);
    }
}
