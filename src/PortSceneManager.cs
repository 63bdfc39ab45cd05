/*
 * Drives the in-port screen. Start runs on scene load: it resets sanity and its debuff, clears
 * per-port state left over from another port, and fills the header from the PortData asset for
 * GameManager.currentPort. It shows only unlocked facility buttons, then lets PortEntryHandler
 * start any arrival story and wires the buttons. Every button goes through OnButtonClicked, which
 * blocks everything except the button set by SetPortRequiredButton while tutorial mode is on. Back
 * opens the supply confirmation only when the fleet has a ship and enough sailors.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;

public class PortSceneManager : MonoBehaviour
{
    public Image backgroundImage;
    public Button marketButton;
    public Button shipyardButton;
    public Button tavernButton;
    public Button nobleDistrictButton;
    public Button backButton;
    public GameObject supplyConfirmPrefab;

    [Header("港口UI")]
    public TMP_Text portNameText;
    public TMP_Text prosperityText;
    public TMP_Text descriptionText;
    public TMP_Text coordinatesText;

    private bool portTutorialMode = false;
    private void Start()
    {
        // === 0) 到港统一执行：理智值回满，清除低理智减益 ===
        GameManager.Instance.sanValue = GameManager.Instance.sanMax; // == 最大

        if (ShipController.Instance != null)
            ShipController.Instance.RemoveDebuff("LowSan");

        // The HUD bar takes a fraction, so 1 is full, matching sanValue having just been set to
        // sanMax.
        if (UI_SailingHUD.Instance != null)
            UI_SailingHUD.Instance.UpdateSan(1f);                    // 理智进度条回满

        // === 1) 清理与基础信息 ===
        string currentPort = GameManager.Instance.currentPort;

        // Both markers are compared with the current port, so state from a previous port is
        // dropped while re-entering the same port keeps it.
        if (GameManager.Instance.lastActiveMerchantPortVisited != currentPort)
        {
            GameManager.Instance.lastActiveMerchantPortVisited = "";
        }

        if (GameManager.Instance.lastPortVisited != currentPort)
        {
            GameManager.Instance.ClearLocalTrendPromotion();
        }

        // Assets are found by naming convention: port key Lisbon loads Data/Ports/PortLisbon. If
        // the load fails, the text, background and button visibility are left as authored in the
        // scene.
        PortData port = Resources.Load<PortData>("Data/Ports/Port" + currentPort);

        if (port != null)
        {
            portNameText.text = port.portName.GetLocalizedString();
            descriptionText.text = port.description.GetLocalizedString();

            string formatString = LocalizationSettings.StringDatabase.GetLocalizedString(

                tableReference: "UITexts",
                tableEntryReference: "PortProsperity"

            );
            prosperityText.text = string.Format(formatString, port.prosperity);
            backgroundImage.sprite = port.background;
            // Signs become hemisphere letters and values are shown unsigned to one decimal:
            // latitude 38.72 and longitude -9.14 give N 38.7° and W 9.1°.
            string latText = port.latitude >= 0 ? "N" : "S";
            string lonText = port.longitude >= 0 ? "E" : "W";
            coordinatesText.text = $"{latText} {Mathf.Abs(port.latitude):0.0}°   {lonText} {Mathf.Abs(port.longitude):0.0}°";

            // A facility is available when the asset enables it or PortUnlockManager reports it
            // unlocked for this port; with no PortUnlockManager, only the asset flag counts.
            bool marketUnlocked = port.hasMarket || (PortUnlockManager.Instance != null && PortUnlockManager.Instance.IsFeatureUnlocked(currentPort, "Market"));
            bool shipyardUnlocked = port.hasShipyard || (PortUnlockManager.Instance != null && PortUnlockManager.Instance.IsFeatureUnlocked(currentPort, "Shipyard"));
            bool tavernUnlocked = port.hasTavern || (PortUnlockManager.Instance != null && PortUnlockManager.Instance.IsFeatureUnlocked(currentPort, "Tavern"));
            bool nobleUnlocked = port.hasNobleDistrict || (PortUnlockManager.Instance != null && PortUnlockManager.Instance.IsFeatureUnlocked(currentPort, "NobleDistrict"));

            marketButton.gameObject.SetActive(marketUnlocked);
            shipyardButton.gameObject.SetActive(shipyardUnlocked);
            tavernButton.gameObject.SetActive(tavernUnlocked);
            nobleDistrictButton.gameObject.SetActive(nobleUnlocked);
        }

        // Called after the UI is filled, so any story starts over a populated screen; it also runs
        // when the PortData asset was missing.
        PortEntryHandler.HandlePortEntry(currentPort);

        marketButton.onClick.AddListener(() => OnButtonClicked("Market"));
        shipyardButton.onClick.AddListener(() => OnButtonClicked("Shipyard"));
        tavernButton.onClick.AddListener(() => OnButtonClicked("Tavern"));
        nobleDistrictButton.onClick.AddListener(() => OnButtonClicked("NobleDistrict"));
        backButton.onClick.AddListener(() => OnButtonClicked("Back"));

    }
    string GetButtonDisplayText(string buttonKey)
    {
        // Reading the button's own child label means the tutorial message names the text actually
        // shown; unknown keys, or a missing label, fall back to the key itself.
        Button btn = buttonKey switch
        {
            "Market" => marketButton,
            "Shipyard" => shipyardButton,
            "Tavern" => tavernButton,
            "NobleDistrict" => nobleDistrictButton,
            "Back" => backButton,
            _ => null
        };

        if (btn != null)
        {
            TMP_Text label = btn.GetComponentInChildren<TMP_Text>();
            if (label != null)
                return label.text;
        }
        return buttonKey;
    }
    /// <summary>
    /// Empty by default, so with tutorial mode on and no required button set, every button is
    /// blocked.
    /// </summary>
    string requiredButton = "";
    public void SetPortRequiredButton(string btn) => requiredButton = btn;

    public void SetPortTutorialMode(bool enable)
    {
        portTutorialMode = enable;
    }

    void OnBackClicked()
    {
        if (GameManager.Instance.ownedShips == null || GameManager.Instance.ownedShips.Count == 0)
        {
            string noShipMsg = LocalizationSettings.StringDatabase.GetLocalizedString(
                tableReference: "Dialogs",
                tableEntryReference: "NoShipWarning"
            );
            DialogueManager.Instance.ShowSystemMessage(noShipMsg);
            return;
        }
        // At least a third of the fleet's sailor capacity, rounded up, must be aboard: a capacity
        // of 40 needs 14.
        int required = Mathf.CeilToInt(GameManager.Instance.GetTotalFleetMaxSailors() / 3f);
        if (GameManager.Instance.currentSailors < required)
        {
            string shortMsg = LocalizationSettings.StringDatabase.GetLocalizedString(
                tableReference: "Dialogs",
                tableEntryReference: "NotEnoughSailors"
            );
            DialogueManager.Instance.ShowSystemMessage(shortMsg);
            return;
        }

        // The confirmation prefab is placed under the first Canvas found, without keeping its
        // world position, and shown through its SupplyConfirmPanel.
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas == null) { Debug.LogError("场景里找不到 Canvas！"); return; }

        var go = Instantiate(supplyConfirmPrefab, canvas.transform, false);
        var panel = go.GetComponent<SupplyConfirmPanel>();
        if (panel != null) panel.ShowPanel();
        else Debug.LogError("SupplyConfirmPanel 组件未挂在 Prefab 上！");
    }

    void OnButtonClicked(string target)
    {
        // In tutorial mode a wrong button only produces a movement-locking hint naming the
        // required button, and no scene changes.
        if (portTutorialMode&&target!= requiredButton)
        {
            string displayText = GetButtonDisplayText(requiredButton);
            DialogueManager.Instance.StartDialogueById(
                npcId: "NewMan",
                text: $"这儿可不是{displayText}！",
                choices: null, lockMovement: true
                );
            return; // 阻止跳转
        }

        switch (target)
        {
            case "Market":
                SceneManager.LoadScene("MarketScene");
                break;
            case "Shipyard":
                SceneManager.LoadScene("ShipyardScene");
                break;
            case "Tavern":
                // The EnterTavern event is raised before the scene load starts.
                StoryEventManager.Instance.TriggerEvent("EnterTavern");
                SceneManager.LoadScene("TavernScene");
                break;
            case "NobleDistrict":
                SceneManager.LoadScene("NobleDistrictScene");
                break;
            case "Back":
                OnBackClicked();
                break;
        }
    }
}
