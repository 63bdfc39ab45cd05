/*
 * Keeps a list of unlocked (port, feature) pairs that the save copies out and loads back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 记录剧情解锁的港口设施（市场、船厂、酒馆、贵族区），随存档保存。
/// </summary>
public class PortUnlockManager : PersistentSingleton<PortUnlockManager>
{
    public List<PortFeatureEntry> unlockedFeatures = new List<PortFeatureEntry>();

    public void UnlockFeature(string portKey, string featureName)
    {
        // The existence check keeps each pair in the list only once.
        if (!IsFeatureUnlocked(portKey, featureName))
            unlockedFeatures.Add(new PortFeatureEntry(portKey, featureName));
    }

    public bool IsFeatureUnlocked(string portKey, string featureName) =>
        unlockedFeatures.Exists(e => e.portKey == portKey && e.featureName == featureName);
}
