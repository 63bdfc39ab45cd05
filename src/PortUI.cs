/*
 * Controls the port popup that appears over a port in the sea view. Show binds the popup to a Port
 * and the ship that reached it, then locks the ship and disables double-click unlock. Update keeps
 * the panel over the port each frame. The buttons open the port, market or recruit flows, or sail
 * away. Sailing out puts that port on a five-second cooldown during which Show ignores it, and
 * Hide restores double-click unlock and drops the bound port and ship.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class PortUI : MonoBehaviour
{
    public static PortUI Instance;
    public GameObject supplyConfirmPrefab;
    public GameObject recruitPopupPrefab;   // 招募弹窗预制体

    public GameObject panel; // 港口窗口面板
    public TMP_Text portNameText; // 港口名称文本
    public TMP_Text prosperityText; // 繁荣度文本
    public GameObject backgroundMask; // 背景遮罩

    public Button dockButton; // 进港按钮
    public Button supplyButton; // 补给按钮
    public Button recruitButton; // 招募水手按钮
    public Button sailButton; // 出发按钮
    public Button tradingCenterButton; // 交易中心按钮

    private Port currentPort; // 当前选中的港口
    private ShipController currentShip; // 当前操作的船只

    /// <summary>
    /// End times in Time.time seconds, keyed by port display name; an entry goes stale, and is not
    /// removed, once its time passes.
    /// </summary>
    private Dictionary<string, float> portCooldowns = new Dictionary<string, float>();
    private float portCooldownDuration = 5f;

    void Awake()
    {
        Instance = this;
        // Double-click unlock is re-enabled here only when a panel is assigned, and only if
        // ShipController already exists at this point.
        if (panel != null)
        {
            panel.SetActive(false); // 确保窗口面板在游戏开始时被禁用
            if (ShipController.Instance != null)
            ShipController.Instance.allowDoubleClickUnlock = true;
        }
        if (backgroundMask != null)
        {
            backgroundMask.SetActive(false); // 确保背景遮罩在游戏开始时被禁用
        }
    }

    void Update()
    {
        // Without a current port the panel stays where it was; the offset of 2 world units up
        // places it above the port's position.
        if (panel.activeSelf && currentPort != null)
        {
            // 让 UI 跟随港口
            Vector3 screenPos = Camera.main.WorldToScreenPoint(currentPort.transform.position + Vector3.up * 2f);
            panel.transform.position = screenPos;
        }
    }

    public void Show(Port port, ShipController ship)
    {
        if (panel == null || port == null || ship == null) return;

        // The lookup uses PortName while GameManager stores PortKey, so cooldowns follow the
        // display name.
        if (portCooldowns.TryGetValue(port.PortName, out float cooldownEnd) && Time.time < cooldownEnd)
        {
            Debug.Log($"港口 {port.PortName} 冷却中，忽略触发");
            return;
        }

        currentPort = port;
        currentShip = ship;
        GameManager.Instance.currentPort = port.PortKey;
        backgroundMask.SetActive(true);
        panel.SetActive(true); // 激活窗口面板

        portNameText.text = "港口名：" + port.PortName;
        prosperityText.text = "繁荣度：" + port.Prosperity.ToString();

        // Listeners are cleared before adding, since Show runs for each port reached and would
        // otherwise stack callbacks that act on earlier ports.
        dockButton.onClick.RemoveAllListeners();
        dockButton.onClick.AddListener(() => EnterPort(port));

        supplyButton.onClick.RemoveAllListeners();
        supplyButton.onClick.AddListener(() => Supply(port));

        recruitButton.onClick.RemoveAllListeners();
        recruitButton.onClick.AddListener(() => RecruitCrew(port));

        sailButton.onClick.RemoveAllListeners();
        sailButton.onClick.AddListener(() => SailOut(port));
        tradingCenterButton.onClick.RemoveAllListeners();
        tradingCenterButton.onClick.AddListener(() => OpenTradingCenter(port));

        // 锁定船只，防止 double-click 影响
        currentShip.DisableMovement();
        if (ShipController.Instance != null)
            ShipController.Instance.allowDoubleClickUnlock = false;
    }

    public void Hide()
    {
        panel.SetActive(false); // 禁用窗口面板
        backgroundMask.SetActive(false);

        currentPort = null;
        currentShip = null;
        ShipController.Instance.allowDoubleClickUnlock = true;
    }

    void SailOut(Port port)
    {
        // 恢复船只控制
        if (currentShip != null)
        {
            if (ShipController.Instance != null)
                ShipController.Instance.allowDoubleClickUnlock = true;
            // Hide itself does not re-enable movement, so this must run before Hide clears
            // currentShip.
            currentShip.EnableMovement();
        }
        // 记录冷却时间
        portCooldowns[port.PortName] = Time.time + portCooldownDuration;
        // 关闭港口UI
        Hide();

    }


    void OpenTradingCenter(Port port)
    {
        GameManager.Instance.currentPort = port.PortKey;
        SceneManager.LoadScene("MarketScene");
    }

    public void EnterPort(Port port)
    {

        panel.SetActive(false);
        backgroundMask.SetActive(false);
        // The voyage ends and the port key is set before the load, because the port scene reads
        // GameManager.currentPort when it starts.
        GameManager.Instance.EndVoyage();
        GameManager.Instance.currentPort = port.PortKey;
        SceneManager.LoadScene("PortScene");

    }

    public void Supply(Port port)
    {
        // 在 SeaScene 找到 Canvas
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("SeaScene 找不到 Canvas！");
            return;
        }

        // 实例化预制体，parent 填 canvas.transform（第二个参数 false 是“不要保留世界位置”）
        var go = Instantiate(supplyConfirmPrefab, canvas.transform, false);

        // 拿到它上面的 Panel 脚本，代码驱动显示
        var panel = go.GetComponent<SupplyConfirmPanel>();
        if (panel != null)
            panel.ShowPanel();
        else
            Debug.LogError("SupplyConfirmPanel 组件未挂在 Prefab 上！");
    }

    public void RecruitCrew(Port port)
    {
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas == null) { Debug.LogError("SeaScene 找不到 Canvas！"); return; }

        // 获取舰队总最大水手数
        int totalMax = GameManager.Instance.GetTotalFleetMaxSailors();
        // 当前持有水手数
        int current = GameManager.Instance.currentSailors;

        // 如果已满，直接提示
        if (current >= totalMax)
        {
            DialogueManager.Instance.ShowSystemMessage("已经满员了！");
            return;
        }

        // 缺口 = 总最大 - 当前
        int gap = totalMax - current;
        // 需花费金币：每 3 名水手 1 金币，向上取整
        int goldCost = Mathf.CeilToInt(gap / 3f);

        // 弹窗生成
        var go = Instantiate(recruitPopupPrefab, canvas.transform, false);
        var popup = go.GetComponent<RecruitPopup>();
        // The popup receives the cost together with the full gap it covers.
        popup.Init(goldCost, gap);

    }
    public bool IsPortOnCooldown(Port port)
    {
        // Mirrors the check at the start of Show.
        return portCooldowns.TryGetValue(port.PortName, out float end) && Time.time < end;
    }

}
