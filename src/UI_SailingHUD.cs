/*
 * Shows crew sanity as a slider value and a rounded percentage. WorldFlowManager sends a new ratio
 * each sea day, and Start draws the starting value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 航海界面：理智进度条。
/// </summary>
public class UI_SailingHUD : MonoBehaviour
{
    public static UI_SailingHUD Instance;

    [Header("理智条")]
    public Slider sanBar;
    public TMP_Text sanText;

    void Awake()
    {
        // The last HUD to wake replaces Instance.
        Instance = this;
    }

    void Start()
    {
        UpdateSan(GameManager.Instance.sanValue / GameManager.Instance.sanMax);
    }

    /// <summary>
    /// ratio 为 sanValue / sanMax（0~1）。
    /// </summary>
    public void UpdateSan(float ratio)
    {
        if (sanBar != null) sanBar.value = ratio;
        // Example: a ratio of 0.456 shows "SAN 46%". The slider and the text are each skipped when
        // unassigned.
        if (sanText != null) sanText.text = $"SAN {Mathf.RoundToInt(ratio * 100)}%";
    }
}
