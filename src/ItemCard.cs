/*
 * Inventory slot that shows an item's name, stack count and icon, and opens the item detail panel
 * when clicked. If an item is flagged for first use, the first click instead plays its first-use
 * text, either as speaker dialogue split into lines or as a system message. After that text, the
 * item's key is recorded in GameManager.firstUsedItems and any item-specific story effects run.
 * Setup must run before any click, because the click handler ignores a card that has no item.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

public class ItemCard : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Set by Setup and read later by the click handler and by the dialogue completion callbacks.
    /// </summary>
    private ItemData item;
    private int quantity;


    public void Setup(ItemData data, int qty)
    {

        item = data;
        quantity = qty;



        // 名称
        var nameText = transform.Find("Name").GetComponent<TMP_Text>();
        nameText.text = data.itemName.GetLocalizedString();
        // 数量（堆叠）
        var qtyText = transform.Find("Quantity").GetComponent<TMP_Text>();
        // A single item shows no count, and a stack of 5 shows "x5".
        qtyText.text = qty > 1 ? $"x{qty}" : "";
        // 图标（可以直接赋 Image）
        var image = transform.Find("Icon").GetComponent<Image>();
        // A null icon leaves the prefab's existing sprite in place.
        if (data.icon != null) image.sprite = data.icon;
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        if (item == null) return;

        string key = item.itemKey;

        // ========== 首次查看处理 ==========
        if (item.triggerFirstUse && !GameManager.Instance.firstUsedItems.Contains(key))
        {
            string firstUse = item.firstUseDialogueText.GetLocalizedString();

            // When the localized text is empty, dialogue is skipped: the key is recorded
            // immediately and the panel opens whatever openDetailAfterFirstUse says.
            if (string.IsNullOrEmpty(firstUse))
            {
                // 没有剧情文本就直接记录首次使用
                GameManager.Instance.firstUsedItems.Add(key);
                ItemDetailPanel.Instance.Show(item, quantity);
                return;
            }

            // ========== 使用角色头像 ==========
            if (!string.IsNullOrEmpty(item.firstUseSpeakerId))
            {
                var speaker = CharacterDatabase.Instance.GetCharacter(item.firstUseSpeakerId);
                Sprite portrait = speaker != null ? speaker.portrait : null;
                // An unknown speaker id falls back to showing the raw id as the name, with no
                // portrait.
                string speakerName = speaker != null ? speaker.name.GetLocalizedString() : item.firstUseSpeakerId;

                // 多段对话
                List<string> lines = SplitLines(firstUse);
                List<(string speaker, string line)> dialogueLines = new();

                foreach (var l in lines)
                    dialogueLines.Add((speakerName, l));

                DialogueManager.Instance.StartDialogue(
                    portrait,
                    dialogueLines,
                    onComplete: () =>
                    {
                        // The key is added only in this completion callback, so a click made
                        // before the dialogue finishes starts the first-use text again.
                        GameManager.Instance.firstUsedItems.Add(key);
                        HandleSpecialItemFirstUse(key);

                        if (item.openDetailAfterFirstUse)
                            ItemDetailPanel.Instance.Show(item, quantity);
                    },
                    useShake: true,
                    chainPhase2: true
                );

                return;
            }

            // ========== 无角色头像（系统消息） ==========
            DialogueManager.Instance.ShowSystemMessage(
                firstUse,
                () =>
                {
                    GameManager.Instance.firstUsedItems.Add(key);
                    HandleSpecialItemFirstUse(key);

                    if (item.openDetailAfterFirstUse)
                        ItemDetailPanel.Instance.Show(item, quantity);
                }
            );

            return;
        }

        // ========== 已读过 → 正常查看 ==========
        ItemDetailPanel.Instance.Show(item, quantity);
    }

    /// <summary>
    /// Splits on newlines, trims each piece and drops blank ones; for example "A\n\n B " gives
    /// ["A", "B"]. Empty input returns one empty line.
    /// </summary>
    List<string> SplitLines(string text)
    {
        if (string.IsNullOrEmpty(text))
            return new List<string> { "" };

        return text
            .Split('\n')
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s))
            .ToList();
    }



    /// <summary>
    /// Story effects run only when a LogPageManager exists in the scene. Reading the father's
    /// letter completes its reading goal, sets the current and long-term goals and writes an event
    /// log entry. Any other key does nothing.
    /// </summary>
    private void HandleSpecialItemFirstUse(string itemKey)
    {
        if (Object.FindObjectOfType<LogPageManager>() == null)
        {
            return;
        }

        if (itemKey == "LetterFromFather")
        {
            GoalManager.Instance.CompleteGoal("ReadFathersLetter");

            GoalManager.Instance.SetCurrentGoal("SaveMoney100000");

            GoalManager.Instance.SetLongTermGoal("FindChina");
            GameManager.Instance.AddEventLog("Log_ReadFathersLetter");
        }


    }
}
