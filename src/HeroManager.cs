/*
 * Holds the current hero's id, three experience totals and HP; character data is looked up by id
 * on every access to info.
 */
using UnityEngine;

/// <summary>
/// 主角数据（常驻单例）：角色信息、三类经验与当前生命值。
/// </summary>
public class HeroManager : PersistentSingleton<HeroManager>
{
    public string heroId;
    public int adventureExp;
    public int tradeExp;
    public int battleExp;
    public int currentHP;

    public CharacterInfo info => CharacterDatabase.Instance.GetCharacter(heroId);

    /// <summary>
    /// 切换主角并回满生命值。
    /// </summary>
    public void SetHero(string id)
    {
        heroId = id;
        // If the database has no entry for the id, HP becomes 0.
        currentHP = info != null ? info.maxHP : 0;
    }

    public void AddTradeExp(int exp) => tradeExp += exp;

    public void AddBattleExp(int exp) => battleExp += exp;
}
