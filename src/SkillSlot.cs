/*
 * Fills one skill slot from a SkillData. The name is localized when SetSkill is called, so a later
 * language change needs another SetSkill call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 角色页上的一个技能格：图标、名字与等级。
/// </summary>
public class SkillSlot : MonoBehaviour
{
    public Image icon;
    public TMP_Text nameText;
    public TMP_Text levelText;

    public void SetSkill(SkillData skill)
    {
        icon.sprite = skill.icon;
        nameText.text = skill.skillName.GetLocalizedString();
        levelText.text = "Lv." + skill.level;
    }
}
