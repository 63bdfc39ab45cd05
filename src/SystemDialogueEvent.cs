/*
 * Freezes the ship and shows the message, then restores movement and calls Complete only once the
 * message is closed, so the event stays open while it is visible.
 */
using UnityEngine;

/// <summary>
/// 系统提示事件：在海上触发，展示一条系统消息。
/// 由 SeaEventManager 调用。
/// </summary>
[CreateAssetMenu(menuName = "SeaEvents/SystemDialogueEvent")]
public class SystemDialogueEvent : SeaEvent
{
    [TextArea]
    public string message;

    public override void TriggerEvent(SeaEventManager manager)
    {
        ShipController.Instance.DisableMovement();
        DialogueManager.Instance.ShowSystemMessage(message, () =>
        {
            ShipController.Instance.EnableMovement();
            Complete();
        });
    }
}
