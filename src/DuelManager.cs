/*
 * Runs a turn-based duel between the player and a randomly acting enemy, then applies its outcome
 * to the wider game. StartDuel stores both fighters and full HP and opens the action buttons. Each
 * PlayerChoose click drives one round coroutine: the enemy picks an action, damage is settled, the
 * matching animation is awaited, HP is reduced and the bars are animated, and then the next round
 * begins or the duel ends. The ending coroutine plays the result sound and animation. A win costs
 * crew and can still turn into a defeat, and a loss or draw shows a defeat screen.
 * waitingPlayerAction gates input so only one round runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class DuelManager : MonoBehaviour
{
    public static DuelManager Instance;
    public BattleAnimator battleAnimator;

    public bool IsDuelActive => isDuelActive;

    /// <summary>
    /// Combatants and running hit points for the current duel, reset by StartDuel; HP never drops
    /// below 0.
    /// </summary>
    private CharacterInfo player;
    private CharacterInfo enemy;
    private int playerHP;
    private int enemyHP;
    private int round;

    // 胜负音效
    private AudioClip winSFX;
    private AudioClip loseSFX;

    private bool isDuelActive = false;
    /// <summary>
    /// isDuelActive spans the whole duel, while waitingPlayerAction is true only while a choice can
    /// be taken, so clicks during round animations are ignored.
    /// </summary>
    private bool waitingPlayerAction = false;

    private void Awake()
    {
        // Keeps the first instance as Instance without marking it persistent across scenes.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);

        // 加载音效资源（放在 Resources/Sounds 下）
        winSFX = Resources.Load<AudioClip>("Sounds/orchestral-win-331233");
        loseSFX = Resources.Load<AudioClip>("Sounds/failure-4-with-gong-69906");
    }

    // 启动决斗（由 DuelUiManager 调用）
    public void StartDuel(CharacterInfo playerCharacter, CharacterInfo enemyCharacter)
    {
        // A second call while a duel runs is ignored, so it cannot reset HP mid-fight.
        if (isDuelActive) return;

        player = playerCharacter;
        enemy = enemyCharacter;
        playerHP = playerCharacter.maxHP;
        enemyHP = enemyCharacter.maxHP;
        round = 1;
        isDuelActive = true;
        waitingPlayerAction = true;

        DuelUiManager.Instance.Log($"⚔️ 决斗开始！ {playerCharacter.name.GetLocalizedString()} VS {enemyCharacter.name.GetLocalizedString()}");
        // 更新 UI（显示 Character 名字、头像、初始 HP）
        DuelUiManager.Instance.SetupCharacters(playerCharacter, enemyCharacter);
        // 开始按钮禁用，战斗按钮启用
        DuelUiManager.Instance.SetStartButtonInteractable(false);
        DuelUiManager.Instance.SetActionButtonsInteractable(true);
    }

    // UI 按钮点击时调用（玩家选择）
    public void PlayerChoose(DuelAction action)
    {
        if (!isDuelActive || !waitingPlayerAction) return;
        // Cleared before the coroutine starts, so a second click in the same frame or during the
        // animation does nothing.
        waitingPlayerAction = false;
        StartCoroutine(PlayerChooseRoutine(action));
    }

    private IEnumerator PlayerChooseRoutine(DuelAction playerAction)
    {
        // Random.Range with int arguments excludes the upper bound, so the enemy picks evenly
        // among the values 0, 1 and 2.
        DuelAction enemyAction = GetRandomAction();

        DuelUiManager.Instance.Log($"---- 第 {round} 回合 ----");
        DuelUiManager.Instance.Log($"{player.name.GetLocalizedString()} 出招：{ActionToString(playerAction)}");
        DuelUiManager.Instance.Log($"{enemy.name.GetLocalizedString()} 出招：{ActionToString(enemyAction)}");

        // 结算伤害
        int dmgToPlayer, dmgToEnemy;
        // Damage, including any random critical roll, is fixed here before the animation plays.
        ResolveRound(player, enemy, playerAction, enemyAction, out dmgToPlayer, out dmgToEnemy);

        // 播放对应动画
        string animKey = GetAnimationKey(playerAction, enemyAction);
        DuelUiManager.Instance.SetActionButtonsInteractable(false);

        bool animFinished = false;
        // The callback sets a local flag that the loop checks once per frame, so the round waits
        // until BattleAnimator reports completion.
        battleAnimator.Play(animKey, false, () => animFinished = true);
        while (!animFinished)
        {
            yield return null;
        }

        // 应用伤害
        playerHP = Mathf.Max(0, playerHP - dmgToPlayer);
        enemyHP = Mathf.Max(0, enemyHP - dmgToEnemy);

        // Player bar first, then enemy bar, half a second each, one after the other.
        yield return DuelUiManager.Instance.AnimateHPCoroutine(true, playerHP, 0.5f);
        yield return DuelUiManager.Instance.AnimateHPCoroutine(false, enemyHP, 0.5f);

        DuelUiManager.Instance.Log($"{player.name.GetLocalizedString()} 受到 {dmgToPlayer} 伤害 -> 剩余 HP:{playerHP}");
        DuelUiManager.Instance.Log($"{enemy.name.GetLocalizedString()} 受到 {dmgToEnemy} 伤害 -> 剩余 HP:{enemyHP}");

        // Either side at 0 ends the duel; otherwise the round counter advances and input reopens.
        if (playerHP <= 0 || enemyHP <= 0)
        {
            yield return EndDuelCoroutine();
        }
        else
        {
            round++;
            waitingPlayerAction = true;
            DuelUiManager.Instance.SetActionButtonsInteractable(true);
        }
    }

    // 辅助：展示战败UI并等待玩家点击
    private void ShowDefeatUI(string message = "你战败了，暴乱的水手把你绑起来，丢进了海里！")
    {
        // Loads and instantiates the defeat prefab on each call; a missing prefab only logs an
        // error, and the message is passed only if the instance has a DuelDefeatUI component.
        GameObject duelDefeatPrefab = Resources.Load<GameObject>("Prefabs/DuelDefeatUI");
        if (duelDefeatPrefab == null)
        {
            Debug.LogError("[DuelManager] Prefabs/DuelDefeatUI 未找到！");
            return;
        }

        GameObject defeatInst = Instantiate(duelDefeatPrefab);
        DuelDefeatUI ui = defeatInst.GetComponent<DuelDefeatUI>();
        if (ui != null)
        {
            ui.Setup(message);
        }
    }

    private IEnumerator EndDuelCoroutine()
    {
        isDuelActive = false;
        waitingPlayerAction = false;

        DuelUiManager.Instance.Log("==== 决斗结束 ====");

        // This coroutine runs only once a side is at 0, so the final branch means both reached 0;
        // that draw also counts as a player loss and plays the losing sound.
        string result = "Draw";
        bool playerWin = false;
        bool playerLose = false;
        
        if (playerHP > 0 && enemyHP <= 0)
        {
            DuelUiManager.Instance.Log($"🎉 {player.name.GetLocalizedString()} 获胜！");
            result = "Win";
            playerWin = true;
            if (winSFX != null) AudioManager.Instance.PlaySFX(winSFX, 1f);
        }
        else if (enemyHP > 0 && playerHP <= 0)
        {
            DuelUiManager.Instance.Log($"💀 {enemy.name.GetLocalizedString()} 获胜！");
            result = "Lose";
            playerLose = true;
            if (loseSFX != null) AudioManager.Instance.PlaySFX(loseSFX, 1f);
        }
        else
        {
            DuelUiManager.Instance.Log("🤝 双方同归于尽！");
            result = "Draw";
            if (loseSFX != null) AudioManager.Instance.PlaySFX(loseSFX, 1f);
            playerLose = true;
        }

        bool animFinished = false;
        // The result string also serves as the animation key: Win, Lose or Draw.
        battleAnimator.Play(result, false, () => animFinished = true);
        while (!animFinished) yield return null;

        DuelUiManager.Instance.SetActionButtonsInteractable(false);
        DuelUiManager.Instance.SetStartButtonInteractable(true);
        yield return new WaitForSeconds(1f);

        // 决斗结算逻辑
        if (playerWin)
        {
            if (GameManager.Instance != null)
            {
                // SAN 增加上限的一半
                GameManager.Instance.AddSan(GameManager.Instance.sanMax / 2f);
                
                // 解除暴乱标志
                GameManager.Instance.mutinyTriggered = false;

                // 船员减少：舰队最大船员总数的 25%
                int lostSailors = Mathf.CeilToInt(GameManager.Instance.GetTotalFleetMaxSailors() * 0.25f);
                // Rounded up, then floored at zero: a fleet maximum of 130 gives 32.5, so 33
                // sailors are lost, and 20 current sailors drop to 0 instead of -13.
                GameManager.Instance.currentSailors = Mathf.Max(0, GameManager.Instance.currentSailors - lostSailors);

                // 显示系统提示
                DialogueManager.Instance.ShowSystemMessage("提督，因为暴乱，船员减少了，船速也下降了！", null);

                DuelUiManager.Instance.Log($"⚓ 决斗虽胜，但失去了 {lostSailors} 名船员！（当前剩余 {GameManager.Instance.currentSailors}）");
            }

            // 当船员清零时才判负
            if (GameManager.Instance.currentSailors <= 0)
            {
                // With no crew left the win becomes a defeat, and the defeat screen is shown
                // instead of a scene change.
                playerLose = true;
                playerWin = false;
                // 播放战败音效
                if (loseSFX != null) AudioManager.Instance.PlaySFX(loseSFX, 1f);
                ShowDefeatUI("💀 船员全数阵亡，舰队彻底失去行动力，你的生涯结束了！");
            }
            else
            {
                // 船员没空，继续游戏并返回大海
                if (SceneTracker.Instance != null)
                {
                    // A win with crew remaining returns to the scene SceneTracker remembers, or
                    // loads SeaScene when there is no tracker.
                    SceneTracker.Instance.ReturnToLastScene();
                }
                else
                {
                    SceneManager.LoadScene("SeaScene");
                }
            }
        }
        else if (playerLose)
        {
            // A loss or draw also clears the mutiny flag, then shows the default defeat message.
            GameManager.Instance.mutinyTriggered = false;
            ShowDefeatUI();
        }
    }

    /// <summary>
    /// Depends on DuelAction having members at the numeric values 0 to 2.
    /// </summary>
    private DuelAction GetRandomAction()
    {
        // 0=防御反击,1=突刺,2=攻守兼备
        return (DuelAction)Random.Range(0, 3);
    }

    /// <summary>
    /// Display names for the duel log, with a fallback label for any other value.
    /// </summary>
    private string ActionToString(DuelAction act)
    {
        switch (act)
        {
            case DuelAction.DefenseCounter: return "防御反击";
            case DuelAction.Thrust: return "突刺";
            case DuelAction.Balanced: return "攻守兼备";
            default: return "未知";
        }
    }

    // 映射到动画 key
    // 这里返回一个 key，方便 BattleAnimator.Play(key)
    private string GetAnimationKey(DuelAction player, DuelAction enemy)
    {
        // Keys are formed as player action versus enemy action, with DefenseCounter shortened to
        // Defense; any pair not matched falls back to Idle.
        if (player == DuelAction.Thrust)
        {
            if (enemy == DuelAction.Thrust) return "ThrustVsThrust";
            if (enemy == DuelAction.DefenseCounter) return "ThrustVsDefense";
            if (enemy == DuelAction.Balanced) return "ThrustVsBalanced";
        }
        else if (player == DuelAction.DefenseCounter)
        {
            if (enemy == DuelAction.Thrust) return "DefenseVsThrust";
            if (enemy == DuelAction.DefenseCounter) return "DefenseVsDefense";
            if (enemy == DuelAction.Balanced) return "DefenseVsBalanced";
        }
        else if (player == DuelAction.Balanced)
        {
            if (enemy == DuelAction.Thrust) return "BalancedVsThrust";
            if (enemy == DuelAction.DefenseCounter) return "BalancedVsDefense";
            if (enemy == DuelAction.Balanced) return "BalancedVsBalanced";
        }
        return "Idle";
    }

    // ---- 伤害结算 ----
    private void ResolveRound(CharacterInfo a, CharacterInfo b, DuelAction actA, DuelAction actB, out int dmgA, out int dmgB)
    {
        // dmgA is the damage A takes (the player in PlayerChooseRoutine) and dmgB the damage B
        // takes; the zeros remain only for a pair that no branch matches.
        dmgA = 0; dmgB = 0;

        // 根据规则表计算
        if (actA == DuelAction.Thrust && actB == DuelAction.DefenseCounter)
        {
            // A 突刺, B 防御反击
            // A 伤 = B 对 A 的普通伤害
            // B 伤 = 1
            dmgA = CalcDamage(b, a);               // B对A伤
            dmgB = 1;                              // A对B伤
        }
        else if (actA == DuelAction.DefenseCounter && actB == DuelAction.Thrust)
        {
            dmgA = 1;                              // B对A伤
            dmgB = CalcDamage(a, b);               // A对B伤
        }
        else if (actA == DuelAction.Thrust && actB == DuelAction.Thrust)
        {
            // 双突刺：双方均按 1.5×攻击力 且强制暴击
            dmgA = CalcDamage(b, a, true, true);
            dmgB = CalcDamage(a, b, true, true);
        }
        else if (actA == DuelAction.Balanced && actB == DuelAction.Balanced)
        {
            dmgA = CalcDamage(b, a);
            dmgB = CalcDamage(a, b);
        }
        else if (actA == DuelAction.Thrust && actB == DuelAction.Balanced)
        {
            // A 突刺，B 攻守兼备：A 受 B 的 1.5×攻击力 强制暴击伤害，B 受 A 的普通伤害
            dmgA = CalcDamage(b, a, true, true);
            dmgB = CalcDamage(a, b);
        }
        else if (actA == DuelAction.Balanced && actB == DuelAction.Thrust)
        {
            // A 攻守兼备，B 突刺：A 受 B 的普通伤害，B 受 A 的 1.5×攻击力 强制暴击伤害
            dmgA = CalcDamage(b, a);
            dmgB = CalcDamage(a, b, true, true);
        }
        else if (actA == DuelAction.DefenseCounter && actB == DuelAction.Balanced)
        {
            // A 防御反击，B 攻守兼备
            // A 伤：B 的伤害 ×1.5
            // B 伤：1
            dmgA = Mathf.RoundToInt(1.5f * CalcDamage(b, a));
            dmgB = 1;
        }
        else if (actA == DuelAction.Balanced && actB == DuelAction.DefenseCounter)
        {
            // A 攻守兼备，B 防御反击
            // A 伤：1
            // B 伤：A 的伤害 ×1.5
            dmgA = 1;
            dmgB = Mathf.RoundToInt(1.5f * CalcDamage(a, b));
        }
        else if (actA == DuelAction.DefenseCounter && actB == DuelAction.DefenseCounter)
        {
            // 双防御反击
            dmgA = dmgB = 1;
        }
    }

    // ResolveRound 中使用的伤害计算函数
    // 攻击力为角色变量（attack），defense 用于减伤（伤害 = max(1, attack - defender.defense)）
    // forceCrit: 强制按崩防规则计算 x2
    // buffed: 若为 true，则先把 attacker.attack 乘 1.5（用于 1.5×攻击力 情形）
    internal static int CalcDamage(CharacterInfo attacker, CharacterInfo defender, bool forceCrit = false, bool buffed = false)
    {
        int atk = attacker.attack;
        // Example: attack 10 buffed becomes 15.
        if (buffed) atk = Mathf.RoundToInt(atk * 1.5f);
        // critChance works as a percentage: Random.Range(0, 100) yields 0 to 99, so a value of 25
        // crits on 25 of the 100 results; a forced crit skips the roll.
        if (forceCrit || Random.Range(0, 100) < attacker.critChance) atk *= 2;
        // Continuing the example, 15 doubled to 30 against defense 12 deals 18, while a plain 10
        // against defense 12 still deals the minimum 1.
        return Mathf.Max(1, atk - defender.defense);
    }
}
