/*
 * Reads a chapter's story, a JSON TextAsset in Resources, into the step list that StoryExecutor
 * plays.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 剧情文件的 JSON 外壳：{"steps":[...]}。
/// </summary>
[System.Serializable]
public class StoryFile
{
    public List<StoryStep> steps = new List<StoryStep>();
}

/// <summary>
/// 从 Resources/Stories/&lt;章节目录&gt;/&lt;key&gt; 读取剧情步骤。
/// </summary>
public static class StoryDatabase
{
    public static List<StoryStep> GetStory(string key, string chapterFolder)
    {
        TextAsset asset = Resources.Load<TextAsset>($"Stories/{chapterFolder}/{key}");
        if (asset == null)
        {
            Debug.LogWarning($"[StoryDatabase] 剧情不存在：{chapterFolder}/{key}");
            // An empty list rather than null, which StoryExecutor.StartStory ignores, so a missing
            // story simply does nothing.
            return new List<StoryStep>();
        }
        return JsonUtility.FromJson<StoryFile>(asset.text).steps;
    }
}
