/*
 * Builds the dialogue box prefab, called once from Host.Setup: a nested Canvas, DialogueManager on
 * the root, and a DialoguePanel whose portrait, name, text and two captioned buttons are stored on
 * the manager.
 */
using UnityEngine;

namespace GameHost
{
    /// <summary>The DialogueUI prefab: the dialogue box DialogueManager drives (area C).</summary>
    public static class DialogueUI
    {
        public static GameObject Create()
        {
            var root = EngineHost.CreatePrefab("DialogueUI");
            Make.Canvas("Canvas", root.transform);
            var manager = root.AddComponent<DialogueManager>();
            var panel = Make.Obj("DialoguePanel", root.transform);
            manager.dialoguePanel = panel;
            manager.portraitImage = Make.Image("Portrait", panel.transform);
            manager.nameText = Make.Text("NameText", panel.transform);
            manager.dialogueText = Make.Text("DialogueText", panel.transform);
            // LabelButton adds a "Label" text child carrying the caption, which a plain
            // Make.Button would lack.
            manager.confirmButton = Make.LabelButton("ConfirmButton", panel.transform, "确定");
            manager.cancelButton = Make.LabelButton("CancelButton", panel.transform, "取消");
            return root;
        }
    }
}
