/*
 * Decides which story scene, if any, runs when the player arrives at a port, keyed by the port's
 * string key. HandlePortEntry first plays one-time first-visit stories gated by chapter. It then
 * dispatches to a per-port handler that compares GoalManager's current goal id against fixed goal
 * strings. Each match resolves a story through StartStory, which looks it up in the current
 * chapter's folder and passes it to StoryExecutor. The Hofn handler instead offers a supply
 * submission and reports per-item progress lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortEntryHandler
{
    public static void HandlePortEntry(string portKey)
    {
        // 首次到达某港口
        if (GameManager.Instance.IsFirstVisit(portKey))
        {
            // The port is marked visited before any story starts, so the first-visit branch runs
            // once per port even when no chapter condition matches; a first visit to Lisbon in
            // chapter 2, for instance, uses up the visit without a story.
            GameManager.Instance.MarkPortVisited(portKey);

            switch (portKey)
            {
                case "Lisbon":
                    if (GameManager.Instance.currentChapterIndex == 1)
                        StartStory("first_time_lisbon");
                    break;
                case "SanJuan":
                    if (GameManager.Instance.currentChapterIndex == 2)
                        StartStory("discovery_san_juan");
                    break;
            }
        }

        // 根据港口+当前目标决定剧情
        switch (portKey)
        {
            // This dispatch runs on every arrival, not just the first, so a first-visit story and
            // a goal story can both be started on the same entry.
            case "Hofn":
                HandleHofn();
                break;
            case "Genoa":
                HandleGenoa();
                break;
            case "Palos":
                HandlePalos();
                break;
            case "Lisbon":
                HandleLisbon();
                break;
            case "Seville":
                HandleSeville();
                break;
            case "LasPalmas":
                HandleLasPalmas();
                break;
            case "SanJuan":
                HandleSanJuan();
                break;
        }
    }

    private static void HandleHofn()
    {
        if (GoalManager.Instance.GetCurrentGoalId() == "HelpIcelandTransport")
        {
            // Supplies are offered only when the previous scene was SeaScene, so coming back to
            // the port view from another scene does not prompt again; a missing SceneTracker also
            // suppresses the prompt.
            if (SceneTracker.Instance != null && SceneTracker.Instance.lastScene == "SeaScene")
                TrySubmitSupplies("HelpIcelandTransport");
        }
    }

    private static void HandleGenoa()
    {
        if (GoalManager.Instance.GetCurrentGoalId() == "ReportToToscanelli")
            StartStory("report_to_toscanelli");
    }

    private static void HandlePalos()
    {
        string goal = GoalManager.Instance.GetCurrentGoalId();
        if (goal == "TalkToPinzonFamily") StartStory("talk_to_pinzonfamily");
        else if (goal == "DepartFromPalos") StartStory("depart_from_palos");
    }

    private static void HandleLisbon()
    {
        string goal = GoalManager.Instance.GetCurrentGoalId();
        if (goal == "SeekPortugalFunding") StartStory("seek_portugal_funding");
        else if (goal == "MeetJohnII") StartStory("report_carib_johnii");
    }

    private static void HandleSeville()
    {
        string goal = GoalManager.Instance.GetCurrentGoalId();
        switch (goal)
        {
            case "SeekSpainFunding":
                StartStory("seek_spain_funding");
                break;
            case "FightPiratesNorthAfrica":
                StartStory("fight_pirates_north_africa");
                break;
            case "GainSpainFunding":
                StartStory("gain_spain_funding");
                break;
            case "ReportToSpanishKings":
                StartStory("report_to_spanish_kings");
                break;
            case "DepartFromPalos":
                // The ship is added once, on the first Seville arrival while this goal is current
                // and the book is held.
                if (GameManager.Instance.HasItem("AncientArcticShipbuildingBook") && !GameManager.Instance.playedStories.Contains("add_ship_by_iceland_book"))
                {
                    GameManager.Instance.MarkStoryPlayed("add_ship_by_iceland_book");
                    StartStory("add_ship_by_iceland_book");
                    // The Carrack asset is loaded from Resources at the time of the call and
                    // listed in Seville's shipyard.
                    PortShipyardManager.Instance.AddShipForPort(
                        "Seville",
                        Resources.Load<ShipData>("Data/Ships/Carrack"),
                        100
                    );
                }
                break;
        }
    }

    private static void HandleLasPalmas()
    {
        if (GoalManager.Instance.GetCurrentGoalId() == "ReachCanaryIslands")
            StartStory("reach_canary_islands");
    }

    private static void HandleSanJuan()
    {

    }

    private static void StartStory(string storyKey)
    {
        // The chapter index picks the ChapterMeta, and the story key is then looked up within that
        // chapter's folder.
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory(storyKey, meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
    }
    private static void TrySubmitSupplies(string goal)
    {
        var task = GameManager.Instance.GetTask(goal);
        // Without a task for this goal the prompt is skipped entirely; choosing no closes it with
        // no change.
        if (task == null) return;

        DialogueManager.Instance.ShowSystemChoice(
            "是否提交已筹集的物资？",
            onYes: () =>
            {
                GameManager.Instance.SubmitSupplies(goal);
                // Progress is shown only after SubmitSupplies runs, reading the same task object
                // fetched before the prompt.
                ShowProgress(task);
            },
            onNo: () => { }
        );
    }
    private static void ShowProgress(SupplyTaskProgress task)
    {
        // 播放提交音效
        var submitClip = Resources.Load<AudioClip>("Sounds/shine-193240");
        if (submitClip != null)
            AudioManager.Instance.PlaySFX(submitClip);
        var lines = new List<string>();
        foreach (var req in task.requirements)
        {
            // For example, 3 delivered of 10 required gives a line showing 3/10 and 7 remaining.
            int remain = req.required - req.delivered;
            lines.Add(
        $"{req.itemKey}: {req.delivered}/{req.required} (剩余 {remain})"
    );
        }
        DialogueManager.Instance.ShowSystemMessages(lines);
    }
}
