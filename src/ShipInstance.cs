/// <summary>
/// 玩家或敌方的一艘船：共享的 ShipData 加上本船的运行时状态（存档形式为 PlayerShipSave）。
/// </summary>
[System.Serializable]
public class ShipInstance
{
    public ShipData data;
    public int currentDurability;
    public int assignedSailors;
    public int currentCargo;
    public int currentSupply;

    /// <summary>
    /// 新船耐久满额，尚无船员。
    /// </summary>
    public ShipInstance(ShipData data)
    {
        this.data = data;
        currentDurability = data.durability;
    }
}
