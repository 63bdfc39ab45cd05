/*
 * Keeps each port's runtime shipyard stock and tech level, seeded from per-port assets and
 * replaceable from save data. RuntimeShipyardEntry is the flat, serializable form of one offered
 * ship. ExportToList produces these entries, and LoadFromList turns them back into ShipData
 * references. Tech levels travel separately through ExportTechLevels and LoadTechLevels.
 * GetShipsForPort filters a port's stock by the port's current tech level, which is 1 for ports
 * with no stored level.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RuntimeShipyardEntry
{
    public string portKey;
    public string shipName;
    public int priceModifier;
    public int requiredTechLevel;

    public RuntimeShipyardEntry(string portKey, string shipName, int priceModifier, int requiredTechLevel)
    {
        this.portKey = portKey;
        this.shipName = shipName;
        this.priceModifier = priceModifier;
        this.requiredTechLevel = requiredTechLevel;
    }
}

public class PortShipyardManager : MonoBehaviour
{
    public static PortShipyardManager Instance;

    /// <summary>
    /// Static, while the tech level map belongs to the instance; only the first manager's Awake
    /// seeds it.
    /// </summary>
    static Dictionary<string, List<PortShipyardData.ShipForSale>> runtimeShipyards = new();
    private Dictionary<string, int> runtimeTechLevels = new();

    public Dictionary<string, int> ExportTechLevels()
    {
        // Returns a copy, so callers can't change the live levels through it.
        return new Dictionary<string, int>(runtimeTechLevels);
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Only these ports get stock and a tech level from assets; other ports have no ships
            // and report tech level 1 until they are set.
            InitFromResources(new[] { "Lisbon", "Seville", "Valencia","Algiers", "Genoa", "London", "Naples", "Rotterdam", "Tunis", "Venice" });
        }
        else
        {
            Destroy(gameObject);
        }
    }
    public void InitFromResources(string[] allPortNames)
    {
        foreach (var portName in allPortNames)
        {
            // The asset path is Data/Shipyards/Shipyard plus the port name, e.g. ShipyardLisbon;
            // if the asset is missing, that port is left untouched.
            var so = Resources.Load<PortShipyardData>("Data/Shipyards/Shipyard" + portName);
            if (so != null)
            {
                // Copies the asset's array into a new list, so adding ships to a port does not
                // change the asset's array.
                runtimeShipyards[portName] = new List<PortShipyardData.ShipForSale>(so.shipsForSale);
                runtimeTechLevels[portName] = so.techLevel;            }
        }
    }
    public void LoadTechLevels(List<SerializableKeyValue> list)
    {
        // Replaces every level, including those seeded from assets; ports not in the list fall
        // back to 1.
        runtimeTechLevels.Clear();
        foreach (var kv in list)
        {
            runtimeTechLevels[kv.key] = kv.value;
        }
    }

    public List<PortShipyardData.ShipForSale> GetShipsForPort(string port)
    {
        // An unknown port gives a new empty list rather than null.
        if (!runtimeShipyards.ContainsKey(port)) return new List<PortShipyardData.ShipForSale>();

        int techLevel = GetTechLevel(port);
        List<PortShipyardData.ShipForSale> result = new();

        // At tech level 2, entries requiring 1 or 2 are listed, as is any entry with a requirement
        // of 0 or less; entries requiring 3 are hidden, and entries with a null ship are skipped.
        foreach (var entry in runtimeShipyards[port])
        {
            if (entry.ship == null) continue;
            // requiredTechLevel is taken from the entry, so ship entries built by AddShipForPort
            // keep the default of 1.
            if (entry.requiredTechLevel <= 0 || techLevel >= entry.requiredTechLevel)
            {
                result.Add(entry);
            }
        }
        // The list is new, but its entries are the stored ShipForSale objects, so editing them
        // changes the port's stock.
        return result;
    }

    /// <summary>
    /// Appends without a duplicate check, so adding the same ship twice lists it twice; an unknown
    /// port is created on demand.
    /// </summary>
    public void AddShipForPort(string port, ShipData newShip, int priceModifier = 100)
    {
        if (!runtimeShipyards.ContainsKey(port))
            runtimeShipyards[port] = new List<PortShipyardData.ShipForSale>();

        var newEntry = new PortShipyardData.ShipForSale
        {
            ship = newShip,
            priceModifier = priceModifier
        };

        runtimeShipyards[port].Add(newEntry);
    }
    public List<RuntimeShipyardEntry> ExportToList()
    {
        List<RuntimeShipyardEntry> list = new();

        foreach (var kvp in runtimeShipyards)
        {
            foreach (var entry in kvp.Value)
            {
                if (entry.ship == null) continue;
                // Stores the ShipData asset's name, which LoadFromList looks up under Data/Ships/,
                // so the asset must sit there under that name to reload.
                list.Add(new RuntimeShipyardEntry(kvp.Key, entry.ship.name, entry.priceModifier, entry.requiredTechLevel));
            }
        }

        return list;
    }

    public void LoadFromList(List<RuntimeShipyardEntry> list)
    {
        // Clears every port first, so ports absent from the list end with no stock; entries whose
        // ShipData can't be loaded are dropped with a warning.
        runtimeShipyards.Clear();

        foreach (var entry in list)
        {
            var shipData = Resources.Load<ShipData>("Data/Ships/" + entry.shipName);
            if (shipData == null)
            {
                Debug.LogWarning("⚠️ ShipData not found: " + entry.shipName);
                continue;
            }

            if (!runtimeShipyards.ContainsKey(entry.portKey))
                runtimeShipyards[entry.portKey] = new List<PortShipyardData.ShipForSale>();

            runtimeShipyards[entry.portKey].Add(new PortShipyardData.ShipForSale
            {
                ship = shipData,
                priceModifier = entry.priceModifier,
                requiredTechLevel = entry.requiredTechLevel
            });
        }
    }
    public int GetTechLevel(string port)
    {
        // Unknown ports report 1, the same floor that SetTechLevel enforces.
        if (!runtimeTechLevels.ContainsKey(port)) return 1;
        return runtimeTechLevels[port];
    }

    public void SetTechLevel(string port, int level)
    {
        // Clamps to at least 1; for example, 0 or -3 is stored as 1.
        runtimeTechLevels[port] = Mathf.Max(1, level);
    }

    public void IncreaseTechLevel(string port)
    {
        // An unknown port starts at 1 and therefore ends at 2 after the increment.
        if (!runtimeTechLevels.ContainsKey(port))
            runtimeTechLevels[port] = 1;

        runtimeTechLevels[port]++;
    }
}
