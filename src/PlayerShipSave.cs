/*
 * Serializable save record of one owned ship: the ShipData it came from, plus its current
 * durability, sailors, cargo and supply.
 */
using UnityEngine;

[System.Serializable]
public class PlayerShipSave
{
    public string id;                // SO文件名，用于查找原始ShipData
    public string shipDataPath;      // Resources路径，如 Data/ShipData/TatraGalleass

    public int currentDurability;
    public int assignedSailors;
    public int currentCargo;
    public int currentSupply;
}
