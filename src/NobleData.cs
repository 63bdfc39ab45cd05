/*
 * Asset created in the editor that describes one noble: an id used for lock checks, a localized
 * name and description, a portrait, and the minimum reputation needed to visit.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "NewNoble", menuName = "Nobles/NobleData")]
public class NobleData : ScriptableObject
{
    [Header("唯一 ID（逻辑用，不本地化）")]
    public string nobleId;

    [Header("本地化字段")]
    public LocalizedString nobleName;
    public LocalizedString description;

    [Header("名人图像/图标")]
    public Sprite portrait;

    [Header("访问需求")]
    public int requiredReputation = 0;
}
