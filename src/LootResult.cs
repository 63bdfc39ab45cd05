using System.Collections.Generic;

/// <summary>
/// 战利品：goods 为贸易品 itemKey → 数量，items 为道具 itemKey → 数量。
/// </summary>
public class LootResult
{
    public Dictionary<string, int> goods = new Dictionary<string, int>();
    public Dictionary<string, int> items = new Dictionary<string, int>();
}
