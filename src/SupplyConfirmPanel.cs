/*
 * Sells supply for gold. ShowPanel fills the tip, proposes an amount and rebinds both buttons.
 * Confirm charges amount × unitPrice through SpendMoney, adds the supply and destroys the panel.
 * Cancel and a successful confirm both destroy the object, so each opening needs a fresh instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;

/// <summary>
/// 出航补给确认面板（由 PortUI / PortSceneManager 从 Prefab 实例化到 Canvas 下）：按单价用金币买补给。
/// 在港口场景确认即出航回到海上。
/// </summary>
public class SupplyConfirmPanel : MonoBehaviour
{
    [Header("补给单价")]
    public int unitPrice = 2;
    public int suggestedDays = 30;

    [Header("界面")]
    public TMP_Text tipText;
    public TMP_InputField inputField;
    public Button confirmButton;
    public Button cancelButton;

    public void ShowPanel()
    {
        gameObject.SetActive(true);
        GameManager gm = GameManager.Instance;
        // 建议购买量：按当前水手吃 suggestedDays 天
        int suggested = Mathf.CeilToInt(gm.currentSailors / (float)WorldFlowManager.Instance.sailorsPerSupply) * suggestedDays;
        tipText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Supply_Tip"),
            gm.supply, unitPrice).Replace("\\n", "\n");
        inputField.text = suggested.ToString();

        // Clearing first keeps a repeated ShowPanel on the same panel from stacking handlers and
        // charging twice.
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(Confirm);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() => Destroy(gameObject));
    }

    private void Confirm()
    {
        // Text that is not a number, and negative amounts, are ignored and the panel stays open.
        // Zero costs nothing, and in port it still sets sail.
        if (!int.TryParse(inputField.text, out int amount) || amount < 0) return;
        if (!GameManager.Instance.SpendMoney(amount * unitPrice))
        {
            DialogueManager.Instance.ShowSystemMessage(LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "MoneyNotEnough"));
            return;
        }
        GameManager.Instance.supply += amount;
        Destroy(gameObject);
        // Outside PortScene a purchase only closes the panel.
        if (SceneManager.GetActiveScene().name == "PortScene") SceneManager.LoadScene("SeaScene");
    }
}
