/*
 * Fills and shows a panel for one item, with localized name and description text looked up at show
 * time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 道具详情面板：显示道具的图标、名字、描述与数量。
/// </summary>
public class ItemDetailPanel : MonoBehaviour
{
    public static ItemDetailPanel Instance;

    public GameObject panel;
    public Image icon;
    public TMP_Text nameText;
    public TMP_Text descriptionText;
    public TMP_Text quantityText;
    public Button closeButton;

    void Awake()
    {
        Instance = this;
        // The close listener is added once in Awake, so Show does not stack listeners.
        closeButton.onClick.AddListener(() => panel.SetActive(false));
    }

    public void Show(ItemData item, int quantity)
    {
        icon.sprite = item.icon;
        nameText.text = item.itemName.GetLocalizedString();
        descriptionText.text = item.description.GetLocalizedString();
        quantityText.text = "x" + quantity;
        panel.SetActive(true);
    }
}
