/*
 * Shows a recruit dialog where the player picks a count between two bounds. It charges 100 money
 * per recruit from GameManager, adds the count to its sailors, fires the "RecruitSailors" story
 * event and destroys itself. Init must be called once before use: it clamps the bounds, fills the
 * tip and wires the controls. Every edit or button press then runs ValidateInput.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;

public class RecruitPopup : MonoBehaviour
{
    [Header("确认招募界面")]
    public TMP_Text tipText;
    public TMP_InputField inputField;
    public Button minButton;
    public Button maxButton;
    public Button confirmButton;
    public Button cancelButton;

    private int minRecruit;
    private int maxRecruit;
    public void Init(int min, int max)
    {
        // A negative max becomes 0, and min is forced into 0..max, so Init(5, 3) gives min 3 and
        // max 3.
        maxRecruit = Mathf.Max(0, max);
        minRecruit = Mathf.Clamp(min, 0, maxRecruit);
        string rawFormat = LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Recruit_Tip");
        // The localized format receives max as {0} and min as {1}; literal backslash-n sequences
        // in it become real line breaks.
        tipText.text = string.Format(rawFormat, maxRecruit, minRecruit).Replace("\\n", "\n");
        inputField.text = minRecruit.ToString();
        ValidateInput();

        minButton.onClick.AddListener(() =>
        {
            inputField.text = minRecruit.ToString();
            ValidateInput();
        });

        maxButton.onClick.AddListener(() =>
        {
            inputField.text = maxRecruit.ToString();
            ValidateInput();
        });

        confirmButton.onClick.AddListener(() =>
        {
            // Text that does not parse skips the purchase, yet the popup is still destroyed below.
            if (int.TryParse(inputField.text, out int recruitCount))
            {
                recruitCount = Mathf.Clamp(recruitCount, minRecruit, maxRecruit);//要求购买水手数量
                int costPerRecruit = 100; // 每人 100 金币
                int totalCost = recruitCount * costPerRecruit;//消费总金币
                if (GameManager.Instance.money < totalCost)//如果金币不足，弹窗告知并返回
                {
                    string hintText = LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "MoneyNotEnough");
                    DialogueManager.Instance.ShowSystemMessage(hintText, null);
                    return;
                }
                //判定通过，开始执行购买
                GameManager.Instance.money-= totalCost;
                GameManager.Instance.currentSailors += recruitCount;

                //触发招募人员剧情事件
                StoryEventManager.Instance.TriggerEvent("RecruitSailors");
            }
            Destroy(gameObject);
        });

        // Cancel closes the popup without touching money or sailors.
        cancelButton.onClick.AddListener(() => { Destroy(gameObject); });

        inputField.onValueChanged.AddListener(_ => ValidateInput());
    }

    private void ValidateInput()
    {
        if (int.TryParse(inputField.text, out int value))
        {
            // Only the maximum is enforced while typing, so the first digits of an amount above the
            // minimum are kept; below the minimum the confirm button stays off.
            value = Mathf.Min(value, maxRecruit);
            // Setting the text fires onValueChanged again. The second pass finds the value already
            // capped.
            inputField.text = value.ToString(); // 强制修正显示内容
            confirmButton.interactable = value >= minRecruit && value <= maxRecruit && maxRecruit > 0;
        }
        else
        {
            // Empty or non-numeric text, such as a lone minus sign, leaves confirm disabled.
            confirmButton.interactable = false;
        }
    }
}
