/*
 * Fixed table that maps chapter numbers to what a chapter needs to begin: its folder, opening
 * story key, hero id and first scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Immutable once built: all four fields are readonly and set only by the constructor.
/// </summary>
public class ChapterMeta
{
    public readonly string chapterFolder;
    public readonly string chapterStartStoryKey;
    public readonly string heroId;
    public readonly string initialSceneName;

    public ChapterMeta(string folder, string startKey, string hero, string scene)
    {
        chapterFolder = folder;
        chapterStartStoryKey = startKey;
        heroId = hero;
        initialSceneName = scene;
    }
}

/// <summary>
/// 章节清单只读表（Portugal 固定为 1）。
/// </summary>
public static class ChapterDatabase
{
    /// <summary>
    /// Indexing with a chapter number that is not listed throws KeyNotFoundException, while
    /// TryGetValue returns false instead.
    /// </summary>
    public static readonly Dictionary<int, ChapterMeta> Meta = new Dictionary<int, ChapterMeta>
    {
        { 1, new ChapterMeta("Portugal", "tutorial_begin", "GilDeAeolia", "SeaScene") },
        { 2, new ChapterMeta("SpainGlory", "spain_glory_begin", "ChristopherColen", "DialogScene") },
    };
}
