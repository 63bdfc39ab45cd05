/*
 * Saves and loads a single JSON save file under the persistent data path. SaveData and the small
 * record classes are plain serializable containers. Keyed values are stored as lists of pairs or
 * entries, a shape JsonUtility can write, unlike dictionaries. SaveGame asks the game manager for
 * a filled SaveData and writes it only when the active scene is one of the listed port-side
 * scenes. LoadGame reads the file back into a new SaveData, or returns null when no file exists.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
[Serializable]
public class EventLogEntry {
    public string key;
    public object[] args;
    public int year;
    public int month;
    public int day;

    /// <summary>
    /// args is a params array, so any arguments after day are collected into it.
    /// </summary>
    public EventLogEntry(string key, int year, int month, int day, params object[] args) {
        this.key = key;
        this.year = year;
        this.month = month;
        this.day = day;
        this.args = args;
    }
}
[Serializable]
public class SupplyTaskProgress
{
    public string goalId;
    /// <summary>
    /// Each requirement pairs an item key with its required and delivered counts for the goal named
    /// by goalId.
    /// </summary>
    public List<SupplyRequirement> requirements = new List<SupplyRequirement>();
}

[Serializable]
public class SupplyRequirement
{
    public string itemKey;
    public int required;
    public int delivered;
}
[Serializable]
public class SerializableKeyValue
{
    public string key;
    public int value;
    public SerializableKeyValue(string key, int value)
    {
        this.key = key;
        this.value = value;
    }
}
[System.Serializable]
public class SerializableCargo
{
    public string itemKey;
    public int quantity;
    public int totalCost;

    public SerializableCargo(string key, int qty, int cost)
    {
        itemKey = key;
        quantity = qty;
        totalCost = cost;
    }
}
[System.Serializable]
public class PortFeatureEntry
{
    public string portKey;
    public string featureName;
    /// <summary>
    /// The empty constructor lets an entry be created first and have its fields filled in
    /// afterwards.
    /// </summary>
    public PortFeatureEntry()
    {
    }
    public PortFeatureEntry(string portKey, string featureName)
    {
        this.portKey = portKey;
        this.featureName = featureName;
    }
}
[Serializable]
public class SaveData
{
    public int currentChapterIndex;
    public string heroId;
    public int money;
    public int reputation;
    public int year;
    public int month;
    public int day;
    public string currentScene; // 场景名

    public int daysAtSea;

    public float sanValue;

    public int supply;

    public int currentSailors;
    public Vector3 lastShipPosition;
    public Quaternion lastShipRotation;

    public string currentPort;
    public string lastPortVisited;

    public int expandRemainingGlobal;
    public string lastActiveMerchantPortVisited;  // 用于锁大副时建议出售
    
    public string currentPortTrendPromotionCategory;
    public int currentPortTrendPromotionValue;

    public string currentGoalId;
    public string longTermGoalId;

    public int adventureExp;
    public int tradeExp;
    public int battleExp;

    public List<PlayerShipSave> ownedShips = new List<PlayerShipSave>();
    public List<SerializableCargo> cargoList = new List<SerializableCargo>();
    public List<string> visitedPorts = new List<string>();
    public List<string> lockedPorts = new List<string>();
    public List<PortFeatureEntry> unlockedPortFeatures = new List<PortFeatureEntry>();
    public List<SerializableKeyValue> lastPortInventoryList = new List<SerializableKeyValue>();
    public List<SerializableKeyValue> lastPortTrendList = new List<SerializableKeyValue>();
    public List<SerializableMarketIntel> marketIntelList = new List<SerializableMarketIntel>();
    public List<SerializableKeyValue> itemList  = new List<SerializableKeyValue>();
    public List<string> firstUsedItems = new List<string>();
    public List<string> unlockedBoundaries = new List<string>();
    public List<string> achievedGoals = new List<string>(); 
    public List<string> playedStories = new List<string>();
    public List<EventLogEntry> eventLogs = new List<EventLogEntry>();
    public List<string> triggeredSeaEvents = new List<string>();
    public List<SupplyTaskProgress> supplyTasks = new List<SupplyTaskProgress>();
    public List<SerializableKeyValue> learnedSkillList = new List<SerializableKeyValue>();
    public List<RuntimeShipyardEntry> runtimeShipyardList = new List<RuntimeShipyardEntry>();
    public List<SerializableKeyValue> portTechLevels = new List<SerializableKeyValue>();
    public List<string> lockedNobleIds = new List<string>();

    /// <summary>
    /// A new SaveData starts with both volumes at full (1).
    /// </summary>
    public float bgmVolume = 1f;
    public float sfxVolume = 1f;
}

public static class SaveManager
{
    /// <summary>
    /// The file name is fixed, so there is one save slot and each save overwrites it.
    /// </summary>
    private static string saveFileName = "savegame.json";

    private  static string  SavePath
    {
        get
        {
            // Path.Combine inserts the platform's separator between the persistent data folder and
            // the file name.
            return Path.Combine(Application.persistentDataPath, saveFileName);
        }
    }
    // 可保存的场景列表
    public static string[] savableScenes = { "PortScene", "MarketScene", "NobleDistrictScene", "ShipyardScene", "TavernScene" };
    /// <summary>
    /// Compares the active scene's name exactly against savableScenes; adding a name to that array
    /// makes the matching scene savable.
    /// </summary>
    public static bool CanSave()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        return Array.Exists(savableScenes, s => s == currentScene);
    }
    // 检查是否存在存档
    public static bool HasSave()
    {
        return File.Exists(SavePath);
    }

    public static void DeleteSave()
    {
        // Calling this when no file exists does nothing.
        if (HasSave())
        {
            File.Delete(SavePath);
        }
    }
    public static void SaveGame()
    {
        // Both guards only log and return, so the caller gets no signal that nothing was written.
        if (!GameManager.Instance)
        {
            Debug.LogWarning("GameManager 未初始化");
            return;
        }
        if (!CanSave())
        {
            Debug.Log("当前场景不可存档");
            return;
        }

        SaveData data = GameManager.Instance.GetSaveData();
        // Passing true produces indented JSON; WriteAllText then replaces any existing file
        // completely.
        string json = JsonUtility.ToJson(data, true);
        File.WriteAllText(SavePath, json);

        Debug.Log("游戏已保存：" + SavePath);
    }

    public static SaveData LoadGame()
    {
        if (!HasSave())
        {
            Debug.LogWarning("存档不存在");
            return null;
        }

        // Errors from reading or parsing are not handled here and propagate to the caller.
        string json = File.ReadAllText(SavePath);
        return JsonUtility.FromJson<SaveData>(json);
    }
}
