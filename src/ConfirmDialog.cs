/*
 * A one-shot yes/no dialog. Show sets the message, stores both callbacks, activates the object and
 * wires each button to run its callback and then destroy the dialog, so each instance answers only
 * once.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmDialog : MonoBehaviour
{
    public TextMeshProUGUI messageText;
    public Button confirmButton;
    public Button cancelButton;

    private Action onConfirm;
    private Action onCancel;

    public void Show(string message, Action onConfirm, Action onCancel)
    {
        messageText.text = message;
        this.onConfirm = onConfirm;
        this.onCancel = onCancel;
        gameObject.SetActive(true);

        // Drops listeners added by an earlier Show so that callbacks do not stack.
        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        confirmButton.onClick.AddListener(() =>
        {
            onConfirm?.Invoke();
            Destroy(gameObject);
        });

        cancelButton.onClick.AddListener(() =>
        {
            onCancel?.Invoke();
            Destroy(gameObject);
        });
    }
}
