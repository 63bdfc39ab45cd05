using UnityEngine;

/// <summary>
/// 出航补给确认面板（由 PortUI / PortSceneManager 从 Prefab 实例化到 Canvas 下）。
/// </summary>
public class SupplyConfirmPanel : MonoBehaviour
{
    public void ShowPanel() => gameObject.SetActive(true);
}
