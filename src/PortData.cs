/*
 * ScriptableObject asset for one port, created from the Port/PortData editor menu. Port reads its
 * key, localized name and description, prosperity and coordinates from here in place of its own
 * legacy fields.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "PortData", menuName = "Port/PortData")]
public class PortData : ScriptableObject
{
    [Header("唯一Key")]
    public string portKey;

    [Header("多语言信息")]
    public LocalizedString portName;
    public LocalizedString description;

    [Header("显示资源")]
    public Sprite background;

    public bool hasNobleDistrict = false;

    [Header("港口信息")]
    public int prosperity;
    public float latitude;
    public float longitude;

    [Header("功能开关")]
    public bool hasShipyard = true;
    public bool hasMarket = true;
    public bool hasTavern = true;

    [Header("解锁控制")]
    public bool isInitiallyVisible = true;

    [Header("出航点（可选）")]
    public Vector3 seaSpawnPosition = Vector3.zero;
    /// <summary>
    /// Entered as Euler angles in degrees, for example 0, 0, 180.
    /// </summary>
    [Tooltip("以度数填写出航方向（例如 0, 0, 180）")]
    public Vector3 seaSpawnEuler = Vector3.zero;
    [HideInInspector]
    public Quaternion seaSpawnRotation = Quaternion.identity;
}
