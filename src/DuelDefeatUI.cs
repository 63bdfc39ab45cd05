/*
 * A defeat screen that offers reloading the save or starting over, depending on whether a save
 * exists. Both actions first instantiate the system and dialogue UI prefabs when their singletons
 * are gone, then hand off to GameManager. Reload also loads the saved scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class DuelDefeatUI : MonoBehaviour
{
    public Button reloadButton;
    public Button restartButton;
    public TMP_Text messageText;
    public Image background;

    public void Setup(string customMessage = null)
    {
        // A null or empty message falls back to the built-in defeat text.
        if (messageText != null)
            messageText.text = string.IsNullOrEmpty(customMessage)
                ? "暴乱的水手击败了你，将你推下了船，生涯到此结束了！"
                : customMessage;

        // Exactly one button is shown: reload when a save exists, restart otherwise.
        bool hasSave = SaveManager.HasSave();
        reloadButton.gameObject.SetActive(hasSave);
        restartButton.gameObject.SetActive(!hasSave);

        reloadButton.onClick.AddListener(OnReloadClicked);
        restartButton.onClick.AddListener(OnRestartClicked);
    }

    private void OnReloadClicked()
    {
        SaveData data = SaveManager.LoadGame();
        // A failed load only logs an error and leaves the screen as it is.
        if (data == null)
        {
            Debug.LogError("[DuelDefeatUI] 存档读取失败！");
            return;
        }

        // Missing UI is instantiated from Resources before the scene change; a missing prefab is
        // skipped silently.
        if (SystemUIManager.Instance == null)
        {
            GameObject systemUIPrefab = Resources.Load<GameObject>("Prefabs/SystemUI");
            if (systemUIPrefab != null) Instantiate(systemUIPrefab);
        }
        if (DialogueManager.Instance == null)
        {
            GameObject dialoguePrefab = Resources.Load<GameObject>("Prefabs/DialogueUI");
            if (dialoguePrefab != null) Instantiate(dialoguePrefab);
        }

        GameManager.Instance.LoadFromSaveData(data);
        // GameManager receives the save data before the scene loads; an empty saved scene name
        // falls back to "SeaScene".
        SceneManager.LoadScene(string.IsNullOrEmpty(data.currentScene) ? "SeaScene" : data.currentScene);
    }

    private void OnRestartClicked()
    {
        SaveManager.DeleteSave();

        if (SystemUIManager.Instance == null)
        {
            GameObject systemUIPrefab = Resources.Load<GameObject>("Prefabs/SystemUI");
            if (systemUIPrefab != null) Instantiate(systemUIPrefab);
        }
        if (DialogueManager.Instance == null)
        {
            GameObject dialoguePrefab = Resources.Load<GameObject>("Prefabs/DialogueUI");
            if (dialoguePrefab != null) Instantiate(dialoguePrefab);
        }

        // Starting over passes InitNewGame the chapter GameManager is currently on.
        int chapter = GameManager.Instance != null ? GameManager.Instance.currentChapterIndex : 1;
        GameManager.Instance.InitNewGame(chapter);
    }
}
