/*
 * Runs one ship's battle behavior each time TickBehavior is called with the opposing ships and the
 * BattleManager. The ship obeys its current command: stop in place, sail outward until it leaves
 * the battle circle, or in Auto pick a target, hold formation off its flagship, close to range and
 * fire on a fixed interval. Hits lower the target's HP and bar directly. Sinking or leaving the
 * circle is reported to the manager before the ship object is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 战斗中的一艘船：属性由 BattleManager 按 ShipData 设定，每帧由 BattleManager 调 TickBehavior 执行指令。
/// 击沉与撤退通过 NotifyShipDestroyed / MarkShipRetreated 报告给 BattleManager。
/// </summary>
public class BattleShipController : MonoBehaviour
{
    public enum BattleCommand { Auto, Stop, Retreat }

    [Header("属性")]
    public int HP;
    public int MaxHP;
    public int attackDamage;
    public float moveSpeed;
    public float attackRange;

    [Header("阵营与编队")]
    public bool isPlayerShip;
    public bool isFlagship;
    public BattleShipController flagship;
    public Vector3 formationOffset;
    public Vector3 formationTarget;
    public Vector3 flagshipTarget;
    public BattleShipController focusTarget;

    [Header("引用")]
    public ShipInstance sourceInstance;
    public Slider hpBar;
    public Transform firePoint;
    public Color playerShipColor;
    public Color enemyShipColor;

    /// <summary>
    /// Seconds between shots; the timer only runs while a target is in range and the ship is not
    /// holding formation.
    /// </summary>
    private const float AttackInterval = 1f;
    private static readonly Color SelectedColor = new Color(1f, 1f, 0.4f);

    private BattleCommand command = BattleCommand.Auto;
    private float attackTimer;
    private bool engaged;   // 一旦有敌船进入射程（自己或旗舰），不再保持阵型

    public void SetCommand(BattleCommand cmd) => command = cmd;

    /// <summary>
    /// Selection overrides the side color, and deselecting restores the player or enemy color;
    /// nothing changes if there is no SpriteRenderer.
    /// </summary>
    public void SetSelected(bool selected, bool isPlayer)
    {
        var sr = GetComponent<SpriteRenderer>();
        if (sr != null) sr.color = selected ? SelectedColor : (isPlayer ? playerShipColor : enemyShipColor);
    }

    /// <summary>
    /// Auto：追击集火目标或最近的敌船，进入射程后按间隔开炮；Stop：原地不动；Retreat：驶离战场中心，出圈即撤退。
    /// </summary>
    public void TickBehavior(List<BattleShipController> enemies, BattleManager manager)
    {
        if (command == BattleCommand.Stop) return;

        if (command == BattleCommand.Retreat)
        {
            // The vector from the battle center to the ship; heading toward position plus this
            // vector moves straight outward.
            Vector3 away = transform.position - manager.battleCenter;
            // Once the ship is at battleRadius or beyond, it is reported as retreated and
            // deactivated in the same tick.
            if (away.magnitude >= manager.battleRadius) { manager.MarkShipRetreated(this); gameObject.SetActive(false); return; }
            MoveToward(transform.position + away);
            return;
        }

        // A focus target is used only while it is still in the enemies list; otherwise the nearest
        // non-null enemy is chosen, and with none the ship does nothing this tick.
        BattleShipController target = focusTarget != null && enemies.Contains(focusTarget) ? focusTarget : Nearest(enemies);
        if (target == null) return;

        float distance = Vector3.Distance(transform.position, target.transform.position);
        // engaged latches: nothing in this class clears it, so once true the ship stops following
        // formation for the rest of the battle.
        if (distance <= attackRange) engaged = true;

        // 僚舰在交战前跟随旗舰，保持阵型偏移
        if (!engaged && !isFlagship && flagship != null && flagship.gameObject.activeSelf && !flagship.engaged)
        {
            MoveToward(flagship.transform.position + formationOffset);
            return;
        }

        if (distance > attackRange)
        {
            MoveToward(target.transform.position);
            return;
        }

        attackTimer += Time.deltaTime;
        if (attackTimer < AttackInterval) return;
        // Reset to zero rather than reduced by the interval: if a frame pushes the timer to 1.02,
        // the extra 0.02 is dropped.
        attackTimer = 0f;
        // HP is clamped at 0: a 25 HP target hit for 10 goes to 15, then 5, then 0, and sinks on
        // the third shot.
        target.HP = Mathf.Max(0, target.HP - attackDamage);
        if (target.hpBar != null) target.hpBar.value = target.HP;
        if (target.HP <= 0)
        {
            manager.NotifyShipDestroyed(target);
            target.gameObject.SetActive(false);
        }
    }

    private BattleShipController Nearest(List<BattleShipController> ships)
    {
        BattleShipController best = null;
        foreach (var s in ships)
            if (s != null && (best == null || Vector3.Distance(transform.position, s.transform.position) < Vector3.Distance(transform.position, best.transform.position)))
                best = s;
        return best;
    }

    private void MoveToward(Vector3 point)
    {
        Vector3 dir = point - transform.position;
        // Skips very small moves, so LookRotation never receives a near-zero direction.
        if (dir.magnitude < 0.01f) return;
        // Turns the ship so its local up axis points along the move direction, keeping forward on
        // the z axis.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, dir);
        // The step is capped at the remaining distance, so the ship stops on the point instead of
        // overshooting it.
        transform.position += dir.normalized * Mathf.Min(moveSpeed * Time.deltaTime, dir.magnitude);
    }
}
