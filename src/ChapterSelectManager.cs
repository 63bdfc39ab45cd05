/*
 * Creates one button per entry in ChapterDatabase.Meta, labeled from the UITexts table, and each
 * button starts a new game at that chapter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// 章节选择界面（ChapterSelectScene）：为 ChapterDatabase.Meta 的每一章生成一个按钮，点击即从该章开始新游戏。
/// </summary>
public class ChapterSelectManager : MonoBehaviour
{
    [Header("章节按钮")]
    public Button chapterButtonPrefab;
    public Transform buttonContainer;

    void Start()
    {
        foreach (var kv in ChapterDatabase.Meta)
        {
            // Copied to a local, so each button's listener calls InitNewGame with its own chapter
            // number.
            int chapter = kv.Key;
            Button button = Instantiate(chapterButtonPrefab, buttonContainer);
            button.name = "chapter" + chapter + "Button";
            // 按钮文字：UITexts 中的 "Chapter_<章节目录>"
            button.GetComponentInChildren<TMP_Text>().text =
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Chapter_" + kv.Value.chapterFolder);
            button.onClick.AddListener(() => GameManager.Instance.InitNewGame(chapter));
        }
    }
}
