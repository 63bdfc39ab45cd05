/*
 * Shows only the command buttons that fit the battle manager's current ship selection, and passes
 * clicks either to the manager's global commands or straight to the selected ships. Start hides
 * every button, re-enables one group based on the selection, and gives each assigned skill button
 * a hotkey, a cooldown and a logging callback. The selectedShips and playerShips lists are read
 * fresh on each call, so visibility follows the selection only when UpdateButtons or
 * UpdateOperateButtons is called again after it changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleUI : MonoBehaviour
{
    /// <summary>
    /// Supplies selectedShips and playerShips and receives the four global commands; while it is
    /// null every command button stays hidden and every click handler does nothing.
    /// </summary>
    public BattleManager battleManager;

    [Header("全局指令按钮")]
    public Button allRetreatButton;
    public Button allStopButton;
    public Button allAttackButton;
    public Button resetButton;

    [Header("友方单舰指令按钮")]
    public Button retreatButton;
    public Button stopButton;
    public Button attackButton;

    [Header("敌方指令按钮")]
    public Button focusButton;

    [Header("技能按钮")]
    public SkillButton formationSkill;    // 阵型技能，示例按 1
    public SkillButton commanderSkill1;   // 指挥官技能1，示例按 2
    public SkillButton commanderSkill2;   // 指挥官技能2，示例按 3
    public SkillButton commanderSkill3;   // 指挥官技能3，示例按 4
    public SkillButton deputySkill;       // 副官技能，示例按 5

    private void Start()
    {
        // 初始状态参照选中项
        UpdateOperateButtons();
        // 初始化示例技能按钮
        UpdateSkillButtons();
    }

    /// <summary>
    /// Refreshes only the command buttons; skill buttons keep the settings they were given once in
    /// Start.
    /// </summary>
    public void UpdateButtons()
    {
        UpdateOperateButtons();
    }

    // 初始化技能按钮的快捷键、冷却与回调
    private void UpdateSkillButtons()
    {
        // Only when all five slots are empty does it warn and stop; any assigned slot is
        // configured, and each empty one is skipped by its own null check.
        if (formationSkill == null && commanderSkill1 == null && commanderSkill2 == null && commanderSkill3 == null && deputySkill == null)
        {
            Debug.LogWarning("[BattleUI] 没有分配任何 SkillButton（formation/commander/deputy 都为空）");
            return;
        }

        // 阵型技能示例：按 1 释放，一次性（示例使用 oneShot + onCast）
        if (formationSkill != null)
        {
            formationSkill.hotkey = KeyCode.Alpha1;
            // With oneShot set, SkillButton never reads cooldownTime, so this value has no effect
            // and the first cast locks the button for good.
            formationSkill.cooldownTime = 9999f;
            formationSkill.oneShot = true;
            formationSkill.onCast.AddListener(() => {
                Debug.Log("阵型技能释放！全队加防御！（示例）");
            });
        }

        // 指挥官技能1（如 炮击加成）按 2
        if (commanderSkill1 != null)
        {
            commanderSkill1.hotkey = KeyCode.Alpha2;
            commanderSkill1.cooldownTime = 10f;
            commanderSkill1.oneShot = false;
            commanderSkill1.onCast.AddListener(() => {
                Debug.Log("指挥官技能1：炮击加成！（示例）");
            });
        }

        // 指挥官技能2 按 3
        if (commanderSkill2 != null)
        {
            // Unlike commanderSkill1, this slot and the two below leave oneShot as the Inspector
            // holds it (false by default).
            commanderSkill2.hotkey = KeyCode.Alpha3;
            commanderSkill2.cooldownTime = 15f;
            commanderSkill2.onCast.AddListener(() => {
                Debug.Log("指挥官技能2：加速机动！（示例）");
            });
        }

        // 指挥官技能3 按 4
        if (commanderSkill3 != null)
        {
            commanderSkill3.hotkey = KeyCode.Alpha4;
            commanderSkill3.cooldownTime = 20f;
            commanderSkill3.onCast.AddListener(() => {
                Debug.Log("指挥官技能3：紧急维修！（示例）");
            });
        }

        // 副官技能 按 5
        if (deputySkill != null)
        {
            deputySkill.hotkey = KeyCode.Alpha5;
            deputySkill.cooldownTime = 12f;
            deputySkill.onCast.AddListener(() => {
                Debug.Log("副官技能：特殊支援！（示例）");
            });
        }

        Debug.Log("[BattleUI] 技能按钮初始化完成（注意：请在 Inspector 绑定 SkillButton 对象及图标/遮罩）。");
    }

    #region 操作按钮控制
    /// <summary>
    /// Unassigned Inspector slots are skipped so that one missing button does not stop the rest
    /// from updating.
    /// </summary>
    void SafeSetActive(Button b, bool on)
    {
        if (b == null) return;
        b.gameObject.SetActive(on);
    }

    /// <summary>
    /// Every button is hidden first, so afterwards at most one group is visible: the global buttons
    /// for an empty or null selection, friendly commands when every selected ship is the player's,
    /// and focus when every one is an enemy. Example: two player ships plus one enemy fail both
    /// checks and leave everything hidden, as does any null entry in the list.
    /// </summary>
    public void UpdateOperateButtons()
    {
        // 先全部关闭
        SafeSetActive(allRetreatButton, false);
        SafeSetActive(allStopButton, false);
        SafeSetActive(allAttackButton, false);
        SafeSetActive(resetButton, false);

        SafeSetActive(retreatButton, false);
        SafeSetActive(stopButton, false);
        SafeSetActive(attackButton, false);

        SafeSetActive(focusButton, false);

        if (battleManager == null)
        {
            Debug.LogWarning("[BattleUI] battleManager 未绑定，无法根据选中更新操作按钮。");
            return;
        }

        var selected = battleManager.selectedShips ?? new List<BattleShipController>();

        // 无选中 -> 全局按钮
        if (selected.Count == 0)
        {
            SafeSetActive(allRetreatButton, true);
            SafeSetActive(allStopButton, true);
            SafeSetActive(allAttackButton, true);
            SafeSetActive(resetButton, true);
            return;
        }

        // 全是我方
        if (selected.TrueForAll(s => s != null && s.isPlayerShip))
        {
            SafeSetActive(retreatButton, true);
            SafeSetActive(stopButton, true);
            SafeSetActive(attackButton, true);
            return;
        }

        // 全是敌方
        if (selected.TrueForAll(s => s != null && !s.isPlayerShip))
        {
            SafeSetActive(focusButton, true);
            return;
        }

        // 混合时不显示任何按钮
    }

    /// <summary>
    /// The four global handlers only forward to the manager; the null-conditional call turns a
    /// click with no manager into a no-op.
    /// </summary>
    public void OnAllRetreat()
    {
        battleManager?.OnAllRetreat();
    }

    public void OnAllStop()
    {
        battleManager?.OnAllStop();
    }

    public void OnAllAttack()
    {
        battleManager?.OnAllAttack();
    }

    public void OnReset()
    {
        battleManager?.OnReset();
    }

    /// <summary>
    /// Only non-null player ships in the selection get the order; selected enemies are skipped, so
    /// a mixed selection still orders its friendly part.
    /// </summary>
    public void OnRetreat()
    {
        if (battleManager == null) return;
        foreach (var s in battleManager.selectedShips)
        {
            if (s == null) continue;
            if (s.isPlayerShip)
            {
                s.SetCommand(BattleShipController.BattleCommand.Retreat);
            }
        }
        Debug.Log("[BattleUI] 单舰撤退");
    }

    public void OnStop()
    {
        if (battleManager == null) return;
        foreach (var s in battleManager.selectedShips)
        {
            if (s == null) continue;
            if (s.isPlayerShip)
            {
                s.SetCommand(BattleShipController.BattleCommand.Stop);
            }
        }
        Debug.Log("[BattleUI] 单舰停止");
    }

    public void OnAttack()
    {
        if (battleManager == null) return;
        foreach (var s in battleManager.selectedShips)
        {
            if (s == null) continue;
            if (s.isPlayerShip)
            {
                // The attack order is issued as BattleCommand.Auto.
                s.SetCommand(BattleShipController.BattleCommand.Auto);
            }
        }
        Debug.Log("[BattleUI] 单舰进攻");
    }

    public void OnFocus()
    {
        if (battleManager == null) return;

        // 找到第一个选中的敌船作为集火目标
        BattleShipController foundEnemyShip = null;
        // Selection order decides the target: with several enemies selected, only the first
        // non-null one becomes the focus.
        foreach (var s in battleManager.selectedShips)
        {
            if (s == null) continue;
            if (!s.isPlayerShip)
            {
                foundEnemyShip = s;
                break;
            }
        }

        if (foundEnemyShip == null)
        {
            Debug.LogWarning("[BattleUI] 未找到选中的敌船作为集火目标");
            return;
        }

        // 将所有我方船设为该敌船为 focusTarget
        foreach (var player in battleManager.playerShips)
        {
            // Every player ship, selected or not, is switched to Auto and given the target, so
            // focus affects the whole fleet.
            if (player == null) continue;
            player.SetCommand(BattleShipController.BattleCommand.Auto);
            player.focusTarget = foundEnemyShip;
        }

        Debug.Log("[BattleUI] 集火目标设为 " + foundEnemyShip.name);
    }

    // 取消集火（UI 可能需要单独按钮）
    public void CancelFocus()
    {
        if (battleManager == null) return;
        // Only focusTarget is cleared; each ship keeps whatever command it currently has.
        foreach (var player in battleManager.playerShips)
        {
            if (player == null) continue;
            player.focusTarget = null;
        }
        Debug.Log("[BattleUI] 已取消集火（所有我方船）");
    }
    #endregion
}
