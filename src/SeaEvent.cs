/*
 * Runs repeating, chance-gated sea events while the player's ship is active and inside a manager's
 * trigger area. Each frame the manager filters its event list by condition, area and the exclusive
 * rule, and then passes the frame time to each event's timer. A fired event runs its subclass
 * TriggerEvent and stays marked as triggered until that code calls Complete.
 */
using System.Collections.Generic;
using UnityEngine;

// ========================
// sea事件系统 + 船位置控制
// ========================

// 范围类型
public enum TriggerAreaType { Global, Circle, Box }

/// <summary>
/// 海上事件基础类
/// </summary>
public abstract class SeaEvent : MonoBehaviour
{
    [Header("基础属性")]
    public string eventName;
    [TextArea] public string description;

    [Header("立即触发设置")]
    public bool triggerOnceImmediately;

    [Header("出现条件（ConditionChecker 格式）")]
    public string appearCondition = "";

    [Header("触发机制")]
    public float triggerInterval = 30f;
    public float probabilityMultiplier = 1f;


    [Header("只触发一次")]
    public bool triggerOnlyOnce; // 只触发一次不再触发
    private float timer;
    private bool hasTriggeredOnce; // 标记是否触发过

    [Header("事件类型")]
    public SeaEventType eventType = SeaEventType.Parallel;

    [HideInInspector] public bool IsTriggered { get; private set; }

    // ------------------------
    // 条件检查（完全用 ConditionChecker）
    // ------------------------
    public bool CanAppear()
    {
        return ConditionChecker.Instance.CheckCondition(appearCondition);
    }

    // ------------------------
    // 计时器更新
    // ------------------------
    public void UpdateTimer(float deltaTime, SeaEventManager manager)
    {
        if (!CanAppear()) return;


        // === 只触发一次控制 ===
        if (triggerOnlyOnce && GameManager.Instance.triggeredSeaEvents.Contains(eventName))
            return;

        if (triggerOnlyOnce && hasTriggeredOnce)
            return;

        // 判断是否需要允许再次触发

        if (IsTriggered && eventType == SeaEventType.Exclusive) return;



        // 立即触发
        if (triggerOnceImmediately && !hasTriggeredOnce)
        {
            Trigger(manager);
            hasTriggeredOnce = true;
            return;
        }

        if (triggerInterval <= 0) return;

        timer += deltaTime;
        if (timer >= triggerInterval)
        {
            // Random.value lies in 0..1, so a value of 1 or more always fires. With 0.25 and a 30
            // s interval, the event fires about once per 120 s. The timer resets even on a failed
            // roll, dropping any time past the interval.
            if (Random.value <= probabilityMultiplier)
            {
                Trigger(manager);
            }
            timer = 0f;
        }
    }

    // ------------------------
    // 触发事件
    // ------------------------
    public void Trigger(SeaEventManager manager)
    {
        IsTriggered = true;
        hasTriggeredOnce = true;

        if (triggerOnlyOnce)
        {
            if (!GameManager.Instance.triggeredSeaEvents.Contains(eventName))
                GameManager.Instance.triggeredSeaEvents.Add(eventName);
        }

        TriggerEvent(manager);
    }

    public abstract void TriggerEvent(SeaEventManager manager);

    // 完成事件
    public void Complete()
    {
        IsTriggered = false;
    }
}

// ========================
// 管理器
// ========================

public class SeaEventManager : MonoBehaviour
{
    [Header("触发范围")]
    public TriggerAreaType triggerArea = TriggerAreaType.Global;
    public CircleCollider2D circleArea;
    public BoxCollider2D boxArea;

    [Header("事件池")]
    public List<SeaEvent> events = new List<SeaEvent>();

    // 是否存在任意已触发的排他事件
    private bool anyExclusiveTriggered => events.Exists(e => e.IsTriggered && e.eventType == SeaEventType.Exclusive);


    private void Update()
    {
        // 船不存在或没激活 → 直接不跑海上事件
        if (!ShipController.Instance || !ShipController.Instance.isActiveAndEnabled)
            return;
        foreach (var e in events)
        {
            // 条件 + 范围都满足才跑计时
            if (!e.CanAppear() || !IsShipInRange()) continue;

            // 排他逻辑：只允许一个排他事件运行
            if (anyExclusiveTriggered && e.eventType == SeaEventType.Exclusive && !e.IsTriggered)
                continue;

            e.UpdateTimer(Time.deltaTime, this);

        }
    }

    private bool IsShipInRange()
    {
       
        if (triggerArea == TriggerAreaType.Global) return true;

        if (triggerArea == TriggerAreaType.Circle && circleArea)
        {
            // The radius is scaled by the larger world scale axis and measured from this manager's
            // position. For example, radius 5 at scale (2, 3) gives 15.
            float r = circleArea.radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.y);
            return Vector2.Distance(ShipController.Instance.transform.position, transform.position) <= r;
        }

        if (triggerArea == TriggerAreaType.Box && boxArea)
            return boxArea.OverlapPoint(ShipController.Instance.transform.position);

        // A missing collider for the chosen area type counts as out of range.
        return false;
    }
}
