/*
 * Asset for a port's shipyard: its tech level and the ships it offers, each with a price
 * percentage and a minimum tech level.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewShipyard", menuName = "Ship/PortShipyard")]
public class PortShipyardData : ScriptableObject
{
    public string portName;
    public int techLevel;
    public ShipForSale[] shipsForSale;

    [System.Serializable]
    public class ShipForSale
    {
        public ShipData ship;
        public int priceModifier = 100; // 百分比
        public int requiredTechLevel = 1;
    }
}
