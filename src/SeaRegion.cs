/// <summary>
/// 海域（港口市场所在海域、贸易品原产海域）。
/// </summary>
public enum SeaRegion
{
    Iberia,          // 伊比利亚沿岸
    Mediterranean,   // 地中海
    NorthernEurope,  // 北海与北大西洋
    NorthAfrica,     // 北非
    AtlanticIslands, // 大西洋群岛
    Caribbean,       // 加勒比
    EastAsia,        // 东亚
    SouthernAfrica   // 非洲南端
}
