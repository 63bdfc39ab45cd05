/// <summary>
/// 决斗招式：0=防御反击，1=突刺，2=攻守兼备。
/// </summary>
public enum DuelAction { DefenseCounter, Thrust, Balanced }

/// <summary>
/// 决斗角色帧动画。
/// </summary>
public enum CharacterAction { Idle, Thrust }
