/*
 * List card for a single noble. Init shows the noble's localized name and portrait. A click either
 * rejects the visit with a system message, when reputation is below requiredReputation, or passes
 * the noble to NobleVisitService. Init must run before any click, because the handler reads the
 * stored noble.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;


public class NobleCard : MonoBehaviour, IPointerClickHandler
{
    public TMP_Text nameText;
    public Image portraitImage;

    private NobleData noble;

    public void Init(NobleData nobleData)
    {
        noble = nobleData;
        if (nameText != null)
        {
            nameText.text = noble.nobleName.GetLocalizedString();
        }


        if (portraitImage != null)
        {
            portraitImage.sprite = noble.portrait;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Equal reputation is enough; for example, 50 against a requirement of 50 passes.
        if (GameManager.Instance.Reputation < noble.requiredReputation)
        {
            DialogueManager.Instance.ShowSystemMessage("你的声望不足，无法拜访此人。", null);
            return;
        }

        NobleVisitService.Instance.Visit(noble);
    }
}
