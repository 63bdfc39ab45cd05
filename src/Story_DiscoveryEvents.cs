/*
 * Three discovery events that each play a chapter story once. On start, each removes itself if its
 * save key is already in the played-story list. When fired, it records the key, loads the named
 * story from the current chapter's folder, starts it, clears its triggered flag and destroys its
 * own object.
 */
using UnityEngine;

// === LuandaEvent ===
public class LuandaEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoveryLuanda";
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }
    public override void TriggerEvent(SeaEventManager manager)
    {
        // The key is recorded before the story is looked up, so the discovery counts as played
        // even if the lines below throw.
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_luanda", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        // Destroy takes effect at the end of the frame, so Complete has already run on a live
        // object.
        Destroy(gameObject);
    }
}

// === SenegalEvent ===
public class SenegalEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoverySenegal";
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }
    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_senegal", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}

// === SierraLeoneEvent ===
public class SierraLeoneEvent : SeaEvent
{
    private const string SAVE_KEY = "DiscoverySierraLeone";
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }
    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("discovery_sierraleone", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}
