/*
 * Defines a skill asset and loads it from Resources by id, so SkillSlot can show its icon,
 * localized name and level.
 */
using UnityEngine;
using UnityEngine.Localization;

public enum SkillType { Adventure, Trade, Battle }

/// <summary>
/// 技能数据资产（Resources/Data/Skills/&lt;id&gt;）；level 为运行时写入的已学等级。
/// </summary>
[CreateAssetMenu(fileName = "NewSkill", menuName = "Skill/SkillData")]
public class SkillData : ScriptableObject
{
    public LocalizedString skillName;
    public Sprite icon;
    public SkillType type;
    public int level;
}

/// <summary>
/// 按技能 id 查技能；同一 id 每次返回同一资产。
/// </summary>
public class SkillDatabase
{
    public static readonly SkillDatabase Instance = new SkillDatabase();

    /// <summary>
    /// An id with no asset under Data/Skills gives null.
    /// </summary>
    public SkillData GetSkill(string skillId) => Resources.Load<SkillData>("Data/Skills/" + skillId);
}
