using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// BootScene as the Unity scene holds it: the persistent managers, SceneTracker, and the title
    /// Canvas with BootLoader, its four buttons and the title images. Also the confirm-dialog and
    /// global-hint prefabs BootLoader hands on.
    /// </summary>
    public static class BootScene
    {
        public static void Build()
        {
            Make.Add<GameManager>("GameManager");
            Make.Add<SceneTracker>("SceneTracker");
            Make.Add<AudioManager>("AudioManager");
            Make.Add<PortShipyardManager>("PortShipyardManager");
            Make.Add<GoalManager>("GoalManager");
            Make.Add<HeroManager>("HeroManager");
            Make.Add<PortUnlockManager>("PortUnlockManager");
            Make.Add<StoryEventManager>("StoryEventManager");
            Make.Add<StoryExecutor>("StoryExecutor");
            Make.Add<NobleVisitService>("NobleVisitService");
            Make.Add<VideoManager>("VideoManager");
            Make.Add<WorldFlowManager>("WorldFlowManager");

            var canvas = Make.Canvas();
            var boot = canvas.gameObject.AddComponent<BootLoader>();
            boot.confirmDialogPrefab = Host.ConfirmDialogPrefab;
            boot.globalHintPrefab = Host.GlobalHintPrefab;
            boot.dialogueUIPrefab = Host.DialogueUIPrefab;
            boot.systemUIPrefab = Host.SystemUIPrefab;
            boot.tooltipManagerPrefab = Host.TooltipPrefab;
            boot.titleImage = Make.Image("TitleImage", canvas);
            boot.subtitleImage = Make.Image("SubtitleImage", canvas);
            boot.newGameButton = Make.Button("newGameButton", canvas);
            boot.continueButton = Make.Button("continueButton", canvas);
            boot.copyrightNoticeButton = Make.Button("copyrightNoticeButton", canvas);
            boot.exitGameButton = Make.Button("exitGameButton", canvas);
        }

        public static GameObject ConfirmDialog()
        {
            var root = EngineHost.CreatePrefab("ConfirmDialog");
            var dialog = root.AddComponent<ConfirmDialog>();
            dialog.messageText = Make.Text("MessageText", root.transform);
            dialog.confirmButton = Make.Button("confirmButton", root.transform);
            dialog.cancelButton = Make.Button("cancelButton", root.transform);
            return root;
        }

        public static GameObject GlobalHint()
        {
            var root = EngineHost.CreatePrefab("GlobalHint");
            root.AddComponent<RectTransform>();
            root.AddComponent<CanvasGroup>();
            root.AddComponent<GlobalHintManager>();
            Make.Text("HintText", root.transform);
            return root;
        }
    }
}
