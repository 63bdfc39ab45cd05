/*
 * Defines a ship model's fixed stats as an asset. ShipInstance takes only durability from it as
 * starting state, and every ship built from the same asset reads the other stats from it.
 */
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// 船型数据资产（Resources/Data/Ships），资产名即存档中的 id。
/// </summary>
[CreateAssetMenu(fileName = "NewShip", menuName = "Ship/ShipData")]
public class ShipData : ScriptableObject
{
    [Header("唯一 ID（逻辑用，不本地化）")]
    public string shipId;

    [Header("本地化字段")]
    public LocalizedString shipName;
    public Sprite icon;

    [Header("船只属性")]
    public int durability;
    public int cargoCapacity;
    public int maxSailors;
    public int cannons;
    public int sailSpeed;
    public int oarSpeed;
}
