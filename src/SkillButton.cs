using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// SkillButton 支持两种用法：
/// 1) oneShot = true：一次性技能，按下后立刻进入永久冷却（遮罩满）。
/// 2) oneShot = false：普通技能，按下后进入 cooldownTime 的冷却并可在冷却结束后重新使用。
/// 
/// 在 Inspector 中分配：
/// - icon: 技能图标（可选）
/// - cooldownMask: 半透明遮罩（type = Filled, fillMethod = Radial360）
/// - hotkey: 可选的快捷键
/// - onCast: 按下技能时触发的事件（在此 UnityEvent 中调用你的技能逻辑）
/// 
/// 说明：脚本会用 fillAmount 表示剩余冷却比例（1 = 完全冷却，0 = 可用）
/// </summary>
[RequireComponent(typeof(Button))]
public class SkillButton : MonoBehaviour
{
    [Header("UI 引用")]
    public Image icon;                  // 技能图标（可选）
    public Image cooldownMask;          // 作为遮罩的 Image（type=Filled, fillMethod=Radial360）

    [Header("按键/冷却设置")]
    public KeyCode hotkey = KeyCode.None;
    public float cooldownTime = 0f;     // 普通冷却时长（秒）
    public bool oneShot = false;        // 一次性技能：true -> 触发后永久锁定

    [Header("技能事件（按下时触发）")]
    public UnityEvent onCast;

    private bool isCooling = false;
    private float cooldownTimer = 0f;
    private Button button;

    /// <summary>
    /// The Button's onClick is cleared, so any click handlers set in the Inspector are removed and
    /// only TryCast remains.
    /// </summary>
    private void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            // 确保 Button 的 onClick 响应此按钮
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(TryCast);
        }

        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 0f;
        }
    }

    private void Update()
    {
        // 支持键盘触发
        if (hotkey != KeyCode.None && Input.GetKeyDown(hotkey))
        {
            TryCast();
        }

        if (isCooling)
        {
            if (oneShot)
            {
                // 一次性技能触发后，cooldownMask 保持满并不再减少
                if (cooldownMask != null) cooldownMask.fillAmount = 1f;
            }
            else
            {
                cooldownTimer -= Time.deltaTime;
                // With cooldownTime 0 the mask is not updated, which avoids dividing by zero.
                if (cooldownMask != null && cooldownTime > 0f)
                {
                    // The mask shows the share of cooldown still left; 3 of 10 seconds remaining
                    // gives fillAmount 0.3.
                    cooldownMask.fillAmount = Mathf.Clamp01(cooldownTimer / cooldownTime);
                }
                if (cooldownTimer <= 0f)
                {
                    isCooling = false;
                    if (cooldownMask != null) cooldownMask.fillAmount = 0f;
                    if (button != null) button.interactable = true;
                }
            }
        }
    }

    /// <summary>
    /// 尝试释放技能（按键或按钮点击可调用）
    /// </summary>
    public void TryCast()
    {
        // 如果正在冷却，忽略
        if (isCooling) return;

        // 如果按钮被禁用（interactable=false），忽略（UI 状态优先）
        if (button != null && !button.interactable) return;

        // 触发技能逻辑回调
        onCast?.Invoke();

        if (oneShot)
        {
            // 一次性技能：永久锁定
            isCooling = true; // 保持冷却中 true，使得 Update 不再变动
            if (button != null) button.interactable = false;
            if (cooldownMask != null) cooldownMask.fillAmount = 1f; // 直接设置满遮罩
        }
        else
        {
            // 普通冷却技能：进入冷却计时器
            if (cooldownTime > 0f)
            {
                isCooling = true;
                cooldownTimer = cooldownTime;
                if (cooldownMask != null) cooldownMask.fillAmount = 1f;
                if (button != null) button.interactable = false;
            }
        }
    }
}
