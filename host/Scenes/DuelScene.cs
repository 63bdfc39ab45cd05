/*
 * Lays out the duel: a Canvas holding the video animator, the pirate animator and DuelUiManager,
 * with DuelManager on its own root object pointing at the video animator. The UI gets the enemy's
 * CharacterInfo from Resources and both sides' display parts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// DuelScene (area F): DuelManager with BattleAnimator's RawImage, the pirate's CharacterAnimator, and
    /// DuelUiManager with both sides' names, portraits and HP bars, the log, the start and the three action buttons.
    /// </summary>
    public static class DuelScene
    {
        public static void Build()
        {
            var canvas = Make.Canvas();

            var animator = Make.Add<BattleAnimator>("BattleAnimator", canvas);
            animator.targetImage = Make.Add<RawImage>("DuelVideo", animator.transform);
            Make.Add<DuelManager>("DuelManager").battleAnimator = animator;

            var pirate = Make.Add<CharacterAnimator>("PirateAnimator", canvas);
            pirate.targetImage = Make.Image("PirateImage", pirate.transform);

            var ui = canvas.gameObject.AddComponent<DuelUiManager>();
            // Resources.Load yields null if no CharacterInfo exists at that path.
            ui.enemyCharacter = Resources.Load<CharacterInfo>("Data/Characters/MutineerLeader");
            ui.playerNameText = Make.Text("PlayerName", canvas);
            ui.playerPortrait = Make.Image("PlayerPortrait", canvas);
            ui.playerHPBar = Make.Add<Slider>("PlayerHPBar", canvas);
            ui.enemyNameText = Make.Text("EnemyName", canvas);
            ui.enemyPortrait = Make.Image("EnemyPortrait", canvas);
            ui.enemyHPBar = Make.Add<Slider>("EnemyHPBar", canvas);
            ui.logText = Make.Text("LogText", canvas);
            ui.startButton = Make.Button("startButton", canvas, ui.OnStartClicked);
            // Each lambda passes 0, 1 or 2 to OnActionClicked, so the array order and these
            // numbers must agree; all three start non-interactable, leaving only the start button
            // live at first.
            ui.actionButtons = new[]
            {
                Make.Button("defenseCounterButton", canvas, () => ui.OnActionClicked(0)),
                Make.Button("thrustButton", canvas, () => ui.OnActionClicked(1)),
                Make.Button("balancedButton", canvas, () => ui.OnActionClicked(2)),
            };
            foreach (var button in ui.actionButtons) button.interactable = false;
        }
    }
}
