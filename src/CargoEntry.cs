/// <summary>
/// 货舱中的一种货物：数量与买入总成本（存档形式为 SerializableCargo）。
/// </summary>
[System.Serializable]
public class CargoEntry
{
    public string itemKey;
    public int quantity;
    public int totalCost;

    /// <summary>
    /// 平均买入价；战利品等无成本货物为 0。
    /// </summary>
    public float AveragePrice => quantity > 0 ? (float)totalCost / quantity : 0f;
}
