/*
 * Five story sea events that each play one chapter story once and then remove themselves. The save
 * key is the marker checked in Start to delete an already-played event from the scene. It is also
 * the marker written when the event fires. The story id passed to StoryDatabase is a separate
 * string, resolved together with the folder of the current chapter.
 */
using UnityEngine;

// === CalmTheCrew （平息动乱） ===
public class CalmTheCrew : SeaEvent
{
    private const string SAVE_KEY = "CalmTheCrew";
    private void Start()
    {
        // Once the key is saved, the event object is removed at startup on later loads, so it is
        // not left in the scene to fire again.
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        // The key is saved before the story lookup, so the event counts as played even if the
        // lines below throw.
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        // The current chapter index must be valid for ChapterDatabase.Meta when the event fires.
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("calm_the_crew", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        // Clearing IsTriggered matters when the event is set as exclusive, since the manager's
        // exclusive check reads it for every event in its list.
        Complete();
        Destroy(gameObject);
    }
}

// === EnteringNorthSeaEvent （进入北海） ===
public class EnteringNorthSeaEvent : SeaEvent
{
    private const string SAVE_KEY = "EnteringNorthSea";
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("entering_north_sea", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}

// === GhostShip （幽灵船） ===
public class GhostShip : SeaEvent
{
    private const string SAVE_KEY = "GhostShip";
    private void Start()
    {
        // Save keys are mixed-case names, while story ids are lower case with underscores.
        // Renaming either one breaks its link to existing saves or to the story data.
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("ghost_ship", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}

// === MeetJohnIIFromCarib （从加勒比返航遇见约翰二世） ===
public class MeetJohnIIFromCarib : SeaEvent
{
    private const string SAVE_KEY = "MeetJohnIIFromCarib";
    private void Start()
    {
        // Like the other events here, this key alone decides whether the event survives a reload.
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("meet_johnii_from_carib", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}

// === MirageOfAtlantic （大西洋的海市蜃楼） ===
public class MirageOfAtlantic : SeaEvent
{
    private const string SAVE_KEY = "MirageOfAtlantic";
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("mirage_of_atlantic", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}

// === SeaWithoutWind （无风之海) ===
public class SeaWithoutWind : SeaEvent
{
    private const string SAVE_KEY = "SeaWithoutWind";
    private void Start()
    {
        if (GameManager.Instance.playedStories.Contains(SAVE_KEY)) Destroy(gameObject);
    }

    public override void TriggerEvent(SeaEventManager manager)
    {
        GameManager.Instance.MarkStoryPlayed(SAVE_KEY);
        ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
        var story = StoryDatabase.GetStory("sea_without_wind", meta.chapterFolder);
        StoryExecutor.Instance.StartStory(story);
        Complete();
        Destroy(gameObject);
    }
}
