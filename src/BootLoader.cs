using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class BootLoader : MonoBehaviour
{
    [Header("全局UI Prefab")]
    public GameObject globalHintPrefab;

    public GameObject systemUIPrefab;
    public GameObject dialogueUIPrefab;

    public GameObject tooltipManagerPrefab; // 类似 globalHintPrefab，挂 TooltipManager 脚本

    [Header("菜单按钮")]
    public Button newGameButton;
    public Button continueButton;

    public Button copyrightNoticeButton;
    public Button exitGameButton;

    [Header("确认框Prefab")]
    public GameObject confirmDialogPrefab; // 指向你做好的ConfirmDialog Prefab

    [Header("标题图像")]
    public Image titleImage;

    [Header("副标题图像")]
    public Image subtitleImage;

    private void Awake()
    {
        // 告诉 DialogHelper 确认框 Prefab 在哪里
        DialogHelper.confirmDialogPrefab = confirmDialogPrefab;
    }

    private void Start()
    {
        if (titleImage != null && subtitleImage != null)
        {
            StartCoroutine(PlayTitleAndSubtitleIntro());
        }

        if (SystemUIManager.Instance != null)
            Destroy(SystemUIManager.Instance.gameObject);

        if (DialogueManager.Instance != null)
            Destroy(DialogueManager.Instance.gameObject);

        bool hasSave = SaveManager.HasSave();
        continueButton.gameObject.SetActive(hasSave);

        newGameButton.onClick.AddListener(OnNewGameClicked);
        continueButton.onClick.AddListener(OnContinueClicked);

        copyrightNoticeButton.onClick.AddListener(() =>
        {
            SceneManager.LoadScene("CopyrightScene");
        });

        exitGameButton.onClick.AddListener(() =>
        {
            string title = LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "QuitGame_Confirm");
            DialogHelper.ShowConfirm(title, QuitGame, () => Debug.Log("取消退出游戏"));
        });
    }

    private IEnumerator PlayTitleAndSubtitleIntro()
    {
        // 保证有Canvas
        SetupCanvas(titleImage);
        SetupCanvas(subtitleImage);

        titleImage.gameObject.SetActive(true);
        subtitleImage.gameObject.SetActive(true);

        // 初始状态
        titleImage.color = new Color(1, 1, 1, 0);
        titleImage.transform.localScale = Vector3.one * 0.6f;

        subtitleImage.color = new Color(1, 1, 1, 0);
        Vector3 subtitleStartPos = subtitleImage.transform.localPosition;
        subtitleImage.transform.localPosition = subtitleStartPos + new Vector3(0, -200, 0);

        float duration = 3.0f;
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            float t = time / duration;

            // 标题：渐显 + 缩放
            float alpha = Mathf.SmoothStep(0f, 1f, t);
            float scale = Mathf.SmoothStep(0.6f, 1f, t);
            titleImage.color = new Color(1, 1, 1, alpha);
            titleImage.transform.localScale = Vector3.one * scale;

            // 副标题：渐显 + 向中间滑动
            float alpha2 = Mathf.SmoothStep(0f, 1f, t);
            float offsetY = Mathf.SmoothStep(subtitleStartPos.y - 200, subtitleStartPos.y, t);
            subtitleImage.color = new Color(1, 1, 1, alpha2);
            subtitleImage.transform.localPosition = new Vector3(subtitleStartPos.x, offsetY, subtitleStartPos.z);

            yield return null;
        }

        // 最终状态保证
        titleImage.color = Color.white;
        titleImage.transform.localScale = Vector3.one;

        subtitleImage.color = Color.white;
        subtitleImage.transform.localPosition = subtitleImage.transform.localPosition;
    }


    private void SetupCanvas(Image img)
    {
        Canvas canvas = img.GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = img.gameObject.AddComponent<Canvas>();
        }
        canvas.renderMode = RenderMode.ScreenSpaceOverlay; // 覆盖在屏幕上
        canvas.sortingOrder = 100; // 保证在最前面
    }

    private void OnNewGameClicked()
    {
        if (SaveManager.HasSave())
        {
            string title = LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "NewGame_OverwriteConfirm");
            title = title.Replace("\\n", "\n");
            DialogHelper.ShowConfirm(title,
                onConfirm: () =>
                {
                    SaveManager.DeleteSave();
                    StartNewGame();
                },
                onCancel: () =>
                {
                    Debug.Log("取消新游戏，保留现有存档。");
                }
            );
        }
        else
        {
            StartNewGame();
        }
    }

    private void OnContinueClicked()
    {
        SaveData data = SaveManager.LoadGame();
        if (data == null)
        {
            Debug.LogError("[BootLoader] 存档读取失败");
            return;
        }

        SpawnGlobalUI();

        // 加载数据（含 Global+World 统一）
        GameManager.Instance.LoadFromSaveData(data);

        string targetScene = data.currentScene;
        if (!string.IsNullOrEmpty(targetScene))
        {
            SceneManager.LoadScene(targetScene);
        }
        else
        {
            SceneManager.LoadScene("SeaScene");
        }
    }

    private void StartNewGame()
    {
        SpawnGlobalUI();
        SceneManager.LoadScene("ChapterSelectScene");
    }

    private void SpawnGlobalUI()
    {
        if (SystemUIManager.Instance == null && systemUIPrefab != null)
            Instantiate(systemUIPrefab);

        if (DialogueManager.Instance == null && dialogueUIPrefab != null)
            Instantiate(dialogueUIPrefab);

        if (GlobalHintManager.Instance == null && globalHintPrefab != null)
            Instantiate(globalHintPrefab);

        if (TooltipManager.Instance == null && tooltipManagerPrefab != null)
            Instantiate(tooltipManagerPrefab);
    }

    // 游戏退出
    public void QuitGame()
    {
        Application.Quit();

        // 在编辑器中取消播放
#if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
#endif
    }
}
