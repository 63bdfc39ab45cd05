/// <summary>
/// 海域（港口市场所在海域、贸易品原产海域）。代码中未点名任何取值，由贸易数据补齐。
/// </summary>
public enum SeaRegion { }
