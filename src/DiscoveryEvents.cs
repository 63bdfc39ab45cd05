/*
 * Six discovery markers on the sea map, each with its own save key. On Start, a marker destroys
 * itself if GameManager's playedStories already holds its key, so each discovery fires at most
 * once per save. Five of them, when triggered, record the key, start the matching story from the
 * current chapter's folder, call Complete and destroy the marker. AzoresEvent instead freezes the
 * ship and shows two localized system messages, and it does its goal completion, saving,
 * unfreezing and cleanup only in the dialogue callback.
 */
using UnityEngine;

public class ArguinEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryArguin"; // 唯一ID

    /// <summary>
    /// Runs when the marker starts. If the key is already in playedStories, the discovery has been
    /// seen, so the object is removed before it can trigger.
    /// </summary>
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY))
        {
            Destroy(gameObject);
        }
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        // The key is recorded before the story starts, so the Start check above removes this
        // marker on the next scene load even if the story is left unfinished.
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);

        // Meta is indexed by currentChapterIndex, and that chapter's folder decides which copy of
        // the discovery_arguin story is loaded.
        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_arguin", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);

        // Complete is called before Destroy; Unity destroys the object at the end of the frame, so
        // Complete still runs on a live component.
        Complete();
        Destroy(gameObject);
    }
}

public class AzoresEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryAzores"; // 唯一ID

    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY))
        {
            Destroy(gameObject);
        }
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        // Movement stays off until the message callback below turns it back on.
        ShipController.Instance.DisableMovement();

        var message1 = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Azores_Found_1");
        var message2 = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Azores_Found_2");

        // Everything that ends this event runs in this callback, so the goal is completed and the
        // key recorded only after both messages are dismissed; until then the marker is not saved
        // as played.
        DialogueManager.Instance.ShowSystemMessages(new System.Collections.Generic.List<string> { message1, message2 }, () =>
        {
            // 剧情结束后完成任务
            GoalManager.Instance.CompleteGoal("ExploreAtlanticIslands");

            GameManager.Instance.MarkStoryPlayed(SAVE_KEY);

            ShipController.Instance.EnableMovement();
            Complete();
            Destroy(gameObject);
        });
    }
}

public class CongoRiverEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryCongoRiver"; // 唯一ID

    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY))
        {
            Destroy(gameObject);
        }
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);

        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_congo_river", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);

        Complete();
        Destroy(gameObject);
    }
}

public class GambiaRiverEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryGambiaRiver"; // 唯一ID

    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY))
        {
            Destroy(gameObject);
        }
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);

        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_gambia_river", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);

        Complete();
        Destroy(gameObject);
    }
}

public class GoldCoastEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryGoldCoast"; // 唯一ID

    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY))
        {
            Destroy(gameObject);
        }
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);

        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_gold_coast", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);

        Complete();
        Destroy(gameObject);
    }
}

public class GuineaBissauIslandsEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryGuineaBissauIslands"; // 唯一ID

    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY))
        {
            Destroy(gameObject);
        }
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);

        var meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_guinea_bissau_islands", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);

        Complete();
        Destroy(gameObject);
    }
}
