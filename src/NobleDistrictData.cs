/*
 * Asset for each port that lists the nobles of its noble district and sets that district's
 * background; NobleDistrictSceneManager loads it from Resources by portKey.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewNobleDistrict", menuName = "Nobles/NobleDistrictData")]
public class NobleDistrictData : ScriptableObject
{
    [Header("港口名（逻辑用）")]
    public string portKey;

    [Header("背景图")]
    public Sprite background;

    [System.Serializable]
    public class NobleEntry
    {
        /// <summary>
        /// Each entry wraps one NobleData.
        /// </summary>
        public NobleData noble;
    }

    [Header("本地名人列表")]
    public NobleEntry[] nobles;
}
