/*
 * Modal category picker. Init fills the list with one localized button per category, selects the
 * first one, and wires the confirm and cancel buttons. Clicking a button stores its category and
 * turns its label red. Confirm passes the stored category to the callback and destroys the dialog;
 * cancel destroys it without calling back. Init must run before either button is used, because it
 * attaches their listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;

public class PromotionDialog : MonoBehaviour
{
    public TMP_Text titleText;
      public Transform categoryListParent;
    public GameObject categoryButtonPrefab;
    public Button confirmButton;
    public Button cancelButton;

    // 级联面板颜色
    private readonly Color normalColor = Color.black;
    private readonly Color selectedColor = Color.red;
    private List<(GameObject go, TradeItemCategory cat)> buttonList = new List<(GameObject, TradeItemCategory)>();

    private TradeItemCategory? selectedCategory;
    private Action<TradeItemCategory> onConfirm;

    // 初始化分类选择面板
    public void Init(HashSet<TradeItemCategory> categories, Action<TradeItemCategory> onConfirm)
    {
        this.onConfirm = onConfirm;
        // Selection is reset on every Init, so nothing carries over from an earlier call.
        selectedCategory = null;

        // 清空旧按钮
        buttonList.Clear();
        // Removes the rows from any earlier Init so the list holds only this call's categories.
        foreach (Transform child in categoryListParent)
        {
            Destroy(child.gameObject);
        }

        // 只生成功能分类按钮，并本地化
        foreach (var cat in categories)
        {
            var btnObj = Instantiate(categoryButtonPrefab, categoryListParent);
            btnObj.transform.localScale = Vector3.one;
            var label = btnObj.transform.Find("Label")?.GetComponent<TMP_Text>();
            if (label != null)
            {
                // Looks up Category_ followed by the enum name in the Market string table.
                string key = $"Category_{cat.ToString()}";
                label.text = global::UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("Market", key);
                label.color = normalColor;
            }
            buttonList.Add((btnObj, cat));
            // Each closure captures its own cat and btnObj, because foreach gives a fresh variable
            // on each pass.
            btnObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                selectedCategory = cat;
                HighlightButton(btnObj);
            });
        }
        // 默认选中第一个
        if (buttonList.Count > 0)
        {
            // First in the set's enumeration order, which HashSet does not define, so the starting
            // choice is not tied to any sort order.
            selectedCategory = buttonList[0].cat;
            HighlightButton(buttonList[0].go);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(categoryListParent as RectTransform);

        // Cleared first so that repeated Init calls don't stack several confirm or cancel
        // handlers.
        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() =>
        {
            // With an empty category set nothing is ever selected, so confirm does nothing and
            // only cancel closes the dialog.
            if (selectedCategory.HasValue)
            {
                onConfirm?.Invoke(selectedCategory.Value);
                Close();
            }
        });
        cancelButton.onClick.AddListener(Close);
    }

    private void HighlightButton(GameObject selectedButton)
    {
        // Recolors every label: red for the button that is the same object, black for all others.
        foreach (var (go, cat) in buttonList)
        {
            var label = go.transform.Find("Label")?.GetComponent<TMP_Text>();
            if (label != null)
                label.color = (go == selectedButton) ? selectedColor : normalColor;
        }
    }

    private void Close()
    {
        // Destroys the whole dialog object; confirm calls this after the callback, so the callback
        // runs while the dialog still exists.
        Destroy(gameObject);
    }
}
