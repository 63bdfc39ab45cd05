/*
 * Rebuilds a list of event-log rows each time the open button is clicked. Each row is a localized
 * date-and-event line taken from GameManager.eventLogs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// 航海日志（列出 GameManager.eventLogs）。挂在系统界面根上，系统界面存在时即可被 ItemCard 找到；
/// 每次点击日志页按钮时刷新列表。
/// </summary>
public class LogPageManager : MonoBehaviour
{
    public Button openButton;          // 日志页按钮
    public Transform logListParent;
    public GameObject logEntryPrefab;  // 带 TMP_Text 的单条日志

    void Awake()
    {
        // The list is refreshed only on click, so entries added while the page is open do not
        // appear.
        openButton.onClick.AddListener(Refresh);
    }

    void Refresh()
    {
        foreach (Transform child in logListParent) Destroy(child.gameObject);

        // 日志文本在 UITexts 表中，按 日期 + 事件 显示
        foreach (EventLogEntry log in GameManager.Instance.eventLogs)
        {
            GameObject entry = Instantiate(logEntryPrefab, logListParent);
            // The Log_Entry format receives year, month and day as {0}..{2} and the localized
            // event text as {3}.
            entry.GetComponent<TMP_Text>().text = string.Format(
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Log_Entry"),
                log.year, log.month, log.day,
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", log.key));
        }
    }
}
