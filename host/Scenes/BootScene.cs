/*
 * Builds the title scene and the two prefabs the title hands on. Build adds each persistent
 * manager on its own root object, fills AudioManager's per-scene music list, then puts BootLoader
 * on a Canvas and copies in the prefab references Host.Setup stored, so Setup has to run first. A
 * dropdown sample panel is wired by reflection onto private fields. ConfirmDialog and GlobalHint
 * are called from Setup, not from Build.
 */
using TMPro;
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
            AddSceneBGMs(Make.Add<AudioManager>("AudioManager"));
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
            // These five come from Host's static fields; if Host.Setup has not run they are null
            // and BootLoader receives nulls.
            boot.confirmDialogPrefab = Host.ConfirmDialogPrefab;
            boot.globalHintPrefab = Host.GlobalHintPrefab;
            boot.dialogueUIPrefab = Host.DialogueUIPrefab;
            boot.systemUIPrefab = Host.SystemUIPrefab;
            boot.tooltipManagerPrefab = Host.TooltipPrefab;
            boot.titleImage = Make.Image("TitleImage", canvas);
            boot.subtitleImage = Make.Image("SubtitleImage", canvas);
            // The four title buttons get no listener here.
            boot.newGameButton = Make.Button("newGameButton", canvas);
            boot.continueButton = Make.Button("continueButton", canvas);
            boot.copyrightNoticeButton = Make.Button("copyrightNoticeButton", canvas);
            boot.exitGameButton = Make.Button("exitGameButton", canvas);

            // The TMP dropdown sample on a small panel of its own; the placeholder dropdown starts with nothing chosen.
            var sample = Make.Add<DropdownSample>("DropdownSamplePanel", canvas);
            var withPlaceholder = Make.Add<TMP_Dropdown>("DropdownWithPlaceholder", sample.transform);
            // -1 leaves this dropdown with no option selected, unlike its sibling, which keeps the
            // default 0.
            withPlaceholder.value = -1;
            // SetField looks the field up by exact name through reflection, so these strings must
            // match DropdownSample's fields; a misspelt one makes GetField return null and the
            // SetValue call throw.
            Make.SetField(sample, "dropdownWithPlaceholder", withPlaceholder);
            Make.SetField(sample, "dropdownWithoutPlaceholder", Make.Add<TMP_Dropdown>("DropdownWithoutPlaceholder", sample.transform));
            Make.SetField(sample, "text", Make.Text("DropdownSampleText", sample.transform));
            // The button's only listener is the sample's OnButtonClick.
            Make.Button("dropdownSampleButton", sample.transform, sample.OnButtonClick);
        }

        /// <summary>AudioManager's scene BGM list as the inspector holds it (clips in Resources/Sounds).</summary>
        private static void AddSceneBGMs(AudioManager audio)
        {
            // Seven scene-to-clip pairs; several scenes share one clip, and scenes not listed,
            // such as TavernScene, get no entry. Resources.Load returns null for a clip not found
            // under Resources/Sounds, and the entry is still added.
            foreach (var (scene, clip) in new[] { ("BootScene", "BGM_Title"), ("ChapterSelectScene", "BGM_Title"), ("SeaScene", "BGM_Sea"),
                         ("PortScene", "BGM_Port"), ("MarketScene", "BGM_Port"), ("BattleScene", "BGM_Battle"), ("DuelScene", "BGM_Battle") })
                audio.sceneBGMs.Add(new AudioManager.SceneBGM { sceneName = scene, bgmClip = Resources.Load<AudioClip>("Sounds/" + clip), loop = true, volume = 1f });
        }

        public static GameObject ConfirmDialog()
        {
            var root = EngineHost.CreatePrefab("ConfirmDialog");
            var dialog = root.AddComponent<ConfirmDialog>();
            dialog.messageText = Make.Text("MessageText", root.transform);
            // The text and both buttons are stored on ConfirmDialog; their listeners are not set
            // here.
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
            // HintText is created as a child but not assigned to any field here; GlobalHintManager
            // sits on the root beside the CanvasGroup.
            Make.Text("HintText", root.transform);
            return root;
        }
    }
}
