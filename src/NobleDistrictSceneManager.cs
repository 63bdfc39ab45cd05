/*
 * Builds the noble district screen for the current port. On Start it loads the district asset
 * named after GameManager.currentPort and sets the background. It then replaces any existing cards
 * with one NobleCard for each unlocked noble and wires the back button to load PortScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class NobleDistrictSceneManager : MonoBehaviour
{
    public Image backgroundImage;
    public Transform nobleListParent;
    public GameObject nobleCardPrefab;
    public Button outButton;

    private NobleDistrictData currentDistrict;

    void Start()
    {
        string portKey = GameManager.Instance.currentPort;

        LoadNobleDistrict(portKey);

        outButton.onClick.AddListener(OnBackButtonClicked);
    }

    void LoadNobleDistrict(string portKey)
    {
        // For example, port "Lisbon" loads Data/NobleDistricts/NobleDistrictLisbon. If that asset
        // is missing, the screen keeps whatever background and cards are already there.
        currentDistrict = Resources.Load<NobleDistrictData>($"Data/NobleDistricts/NobleDistrict{portKey}");
        if (currentDistrict == null)
        {
            return;
        }

        // 背景图
        if (currentDistrict.background != null)
        {
            backgroundImage.sprite = currentDistrict.background;
        }

        // 清空已有的列表项
        foreach (Transform child in nobleListParent)
        {
            // Destroy runs later in the same frame, so the old cards still exist while the new
            // ones are being added.
            Destroy(child.gameObject);
        }

        // 生成名人卡
        foreach (var entry in currentDistrict.nobles)
        {
            // Locked nobles are left out entirely rather than shown as disabled.
            if (GameManager.Instance.IsNobleLocked(entry.noble.nobleId)) continue;
            CreateNobleCard(entry.noble);
        }
    }

    void CreateNobleCard(NobleData noble)
    {
        GameObject card = Instantiate(nobleCardPrefab, nobleListParent);

        // 获取 NobleCard 脚本并初始化
        var nobleCard = card.GetComponent<NobleCard>();
        if (nobleCard != null)
        {
            nobleCard.Init(noble);
        }
        else
        {
            Debug.LogError("nobleCardPrefab 缺少 NobleCard 组件！");
        }
    }

    /// <summary>
    /// Runs the same reputation check as NobleCard but takes its message from the localized Dialogs
    /// table. When the check passes, it does nothing further.
    /// </summary>
    void OnNobleClicked(NobleData noble)
    {
        // 声望不够
        if (GameManager.Instance.Reputation < noble.requiredReputation)
        {
            DialogueManager.Instance.ShowSystemMessage(LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Visit_Fame_Insufficient"), null);
            return;
        }
    }

    public void OnBackButtonClicked()
    {
        SceneManager.LoadScene("PortScene");
    }
}
