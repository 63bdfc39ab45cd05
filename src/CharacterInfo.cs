/*
 * Character asset with a localized name, a portrait, and duel stats, loaded by id through
 * CharacterDatabase.
 */
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// 角色数据资产（Resources/Data/Characters/&lt;id&gt;）：对话头像与名字、决斗属性。
/// </summary>
[CreateAssetMenu(fileName = "NewCharacter", menuName = "Character/CharacterInfo")]
public class CharacterInfo : ScriptableObject
{
    [Header("本地化字段")]
    public new LocalizedString name;
    public Sprite portrait;

    [Header("决斗属性")]
    public int maxHP;
    public int attack;
    public int defense;
    public int critChance; // 暴击率（百分比）
}

/// <summary>
/// 按说话人 id 查角色；同一 id 每次返回同一资产。
/// </summary>
public class CharacterDatabase
{
    public static readonly CharacterDatabase Instance = new CharacterDatabase();

    /// <summary>
    /// A null or empty id returns null without calling Resources.Load; any other id is loaded from
    /// Data/Characters.
    /// </summary>
    public CharacterInfo GetCharacter(string id) =>
        string.IsNullOrEmpty(id) ? null : Resources.Load<CharacterInfo>("Data/Characters/" + id);
}
