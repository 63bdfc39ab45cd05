/*
 * On the first read of AllPorts, builds a cached, de-duplicated, sorted list of port keys from
 * asset names under Resources/Data/Markets. The list is never reloaded after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PortMarketDatabase
{
    private static List<string> allPorts;

    public static IEnumerable<string> AllPorts
    {
        get
        {
            if (allPorts == null)
                LoadAllPorts();
            return allPorts;
        }
    }

    private static void LoadAllPorts()
    {
        allPorts = new List<string>();

        // 只加载 Resources/Data/Markets 文件夹下名称以 "Market" 开头的资源
        // （约定：市场数据资产命名为 MarketXXXX，XXXX 为港口英文标识）
        var all = Resources.LoadAll<UnityEngine.Object>("Data/Markets");
        foreach (var obj in all)
        {
            string name = obj.name;
            if (name.StartsWith("Market"))
            {
                // The key comes from the asset name, not from a portKey field: MarketAbc yields
                // Abc, and an asset named just Market gives an empty key and is skipped.
                string portKey = name.Substring("Market".Length);
                if (!string.IsNullOrEmpty(portKey))
                    allPorts.Add(portKey);
            }
        }

        // 去重、排序
        allPorts = allPorts.Distinct().OrderBy(p => p).ToList();
        Debug.Log($"[PortMarketDatabase] Loaded {allPorts.Count} ports.");
    }
}
