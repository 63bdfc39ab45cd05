/*
 * Fills the character page from the hero and game manager singletons whenever the page is enabled.
 * Name, money, reputation, the three experience values and the combat stats are each written
 * through a localized format string from the UITexts table. Skill slots are then rebuilt from
 * scratch: all three containers are emptied, and each learned skill id is looked up in the skill
 * database and instantiated under the container that matches its type. Nothing is redrawn if
 * either manager singleton is missing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;

public class CharacterPageManager : MonoBehaviour
{
    [Header("基本信息")]
    public Image portraitImage;
    public TMP_Text nameText;
    public TMP_Text moneyText;
    public TMP_Text reputationText;

    [Header("经验显示")]
    public TMP_Text adventureExpText;
    public TMP_Text tradeExpText;
    public TMP_Text battleExpText;

    [Header("战斗属性")]
    public TMP_Text hpText;
    public TMP_Text attackText;
    public TMP_Text defenseText;
    public TMP_Text critText;

    [Header("技能展示")]
    public Transform adventureSkillContainer;
    public Transform tradeSkillContainer;
    public Transform battleSkillContainer;
    public GameObject skillSlotPrefab;

    void OnEnable()
    {
        RefreshCharacterUI();
    }

    public void RefreshCharacterUI()
    {
        // Both singletons are read throughout, so when either is absent the page keeps its
        // previous text instead of throwing.
        if (HeroManager.Instance == null || GameManager.Instance == null) return;
        
        var info = HeroManager.Instance.info;

        nameText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_Name"),
            info.name.GetLocalizedString());
        moneyText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_Money"),
            GameManager.Instance.money);
        portraitImage.sprite = info.portrait;
        reputationText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_Reputation"),
            GameManager.Instance.Reputation);

        adventureExpText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_AdventureExp"),
            HeroManager.Instance.adventureExp);
        tradeExpText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_TradeExp"),
            HeroManager.Instance.tradeExp);
        battleExpText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_BattleExp"),
            HeroManager.Instance.battleExp);

        // Label_HP gets two arguments: current HP as {0} and maximum HP as {1}.
        hpText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_HP"),
            HeroManager.Instance.currentHP,info.maxHP);
        attackText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_Attack"),
            info.attack);
        defenseText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_Defense"),
            info.defense);
        critText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Label_Crit"),
            info.critChance);

        // 清除旧技能
        foreach (Transform t in adventureSkillContainer) Destroy(t.gameObject);
        // Destroy takes effect at the end of the frame, so old slots and the new ones briefly
        // coexist in the containers.
        foreach (Transform t in tradeSkillContainer) Destroy(t.gameObject);
        foreach (Transform t in battleSkillContainer) Destroy(t.gameObject);

        // 遍历已学技能，动态加载并生成 SkillSlot
        foreach (var kvp in GameManager.Instance.learnedSkills)
        {
            // learnedSkills maps each skill id to the level the hero has learned.
            string skillId = kvp.Key;
            int level = kvp.Value;

            // 从字典加载技能
            SkillData skillData = SkillDatabase.Instance.GetSkill(skillId);
            // Ids that have no database entry are skipped and never produce a slot.
            if (skillData == null) continue;

            // container stays null when the skill type matches none of the three cases.
            Transform container = null;
            switch (skillData.type)
            {
                case SkillType.Adventure:
                    container = adventureSkillContainer;
                    break;
                case SkillType.Trade:
                    container = tradeSkillContainer;
                    break;
                case SkillType.Battle:
                    container = battleSkillContainer;
                    break;
            }

            GameObject slotGO = Instantiate(skillSlotPrefab, container);
            // The learned level is written onto the SkillData object before SetSkill, so the slot
            // reads the level from that object.
            skillData.level = level;
            slotGO.GetComponent<SkillSlot>().SetSkill(skillData);
        }
    }
}
