/// <summary>
/// 贸易品类别。
/// </summary>
public enum TradeItemCategory
{
    /// <summary>
    /// Food is 0 and each later member is one more, so inserting a member shifts the values after
    /// it.
    /// </summary>
    Food,
    Delicacy,
    Luxury,
    Material,
    Misc,
    Mineral,
    Industrial,
    PreciousMetal,
    Alcohol,
    Art,
    Firearm,
    Weapon,
    Livestock,
    Textile,
    Fiber,
    Spice,
    Herb,
    Medicine,
    Gemstone
}
