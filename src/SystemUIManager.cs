/*
 * Wires the persistent system menu's buttons once, in Awake, and skips the wiring when this object
 * is not Instance. Page buttons go through ShowPage, which hides every listed page before showing
 * one, so at most one listed page is open. The volume buttons move music and effect volume
 * together by volumeStep and redraw the label. Start calls ChangeVolume(0) only to show the
 * current level.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// 系统界面根（常驻单例）：其预制体包含角色、船队、货舱、道具与日志页面，
/// 以及打开各页面、切换语言、存档与调节音量的按钮（按钮在 Awake 中绑定，随预制体实例生效）。
/// </summary>
public class SystemUIManager : PersistentSingleton<SystemUIManager>
{
    [System.Serializable]
    public class PageButton
    {
        public Button button;
        public GameObject page;
    }

    [Header("页面")]
    public List<PageButton> pages = new List<PageButton>();   // 每个按钮打开对应页面，并关闭其余页面
    public Button closeButton;

    [Header("语言")]
    public LanguageSwitcher languageSwitcher;
    public Button englishButton;
    public Button chineseButton;

    [Header("存档与音量")]
    public Button saveButton;
    public Button volumeDownButton;
    public Button volumeUpButton;
    public TMP_Text volumeText;
    public float volumeStep = 0.1f;

    protected override void Awake()
    {
        base.Awake();
        if (Instance != this) return;

        foreach (var entry in pages)
        {
            // Read once here, so changing an entry's page later does not change what its button
            // opens.
            GameObject page = entry.page;
            entry.button.onClick.AddListener(() => ShowPage(page));
        }
        // Passing null hides every listed page.
        closeButton.onClick.AddListener(() => ShowPage(null));
        englishButton.onClick.AddListener(languageSwitcher.SetEnglish);
        chineseButton.onClick.AddListener(languageSwitcher.SetChinese);
        saveButton.onClick.AddListener(SaveManager.SaveGame);
        volumeDownButton.onClick.AddListener(() => ChangeVolume(-volumeStep));
        volumeUpButton.onClick.AddListener(() => ChangeVolume(volumeStep));
    }

    void Start()
    {
        // A delta of 0 leaves the levels as they are and only fills the label when the game
        // starts.
        ChangeVolume(0f);
    }

    /// <summary>
    /// 先关闭所有页面再打开目标页（null 即全部关闭），所以再次点击同一页面也会经 OnEnable 刷新。
    /// </summary>
    public void ShowPage(GameObject page)
    {
        // Only listed pages are hidden; a page that is not in the list stays open alongside the
        // one shown.
        foreach (var entry in pages) entry.page.SetActive(false);
        if (page != null) page.SetActive(true);
    }

    /// <summary>
    /// 背景音乐与音效音量一起调节（0~1），随存档保存。
    /// </summary>
    public void ChangeVolume(float delta)
    {
        AudioManager audio = AudioManager.Instance;
        // Example: bgmVolume 0.5 and delta -0.1 request 0.4. The label is read after the set, so
        // it shows whatever AudioManager kept, as a whole percentage.
        audio.SetBGMVolume(audio.bgmVolume + delta);
        audio.SetSFXVolume(audio.sfxVolume + delta);
        // Only the music volume is shown, and the effect volume may differ from it.
        volumeText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_Volume"),
            Mathf.RoundToInt(audio.bgmVolume * 100));
    }
}
