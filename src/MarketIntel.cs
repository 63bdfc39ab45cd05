/*
 * Time-limited price multipliers for an item at a port, with dates stored as yyyyMMdd integers,
 * plus a field-for-field copy class that converts to and from the entry.
 */
using System;
using UnityEngine;

[Serializable]
public class MarketIntelEntry
{
    public string itemKey;
    public string portKey;
    public float multiplier;   // 倍率，如1.2表示价格上涨20%
    public int startDateInt;   // yyyyMMdd
    public int durationDays;   // 天数

    public bool IsExpired(int currentDateInt)
    {
        // The last active day is start plus durationDays minus 1, so a 3-day entry is live on its
        // start day and the next two, and a duration of 0 makes it expired from its start day on.
        // Comparing plain integers works because yyyyMMdd values grow with the calendar.
        int end = AddDaysInt(startDateInt, durationDays - 1);
        return currentDateInt > end;
    }

    private int AddDaysInt(int dateInt, int addDays)
    {
        // Splits the integer into year, month and day digits and lets DateTime handle month and
        // year rollover; digits that form no valid date make the DateTime constructor throw.
        int y = dateInt / 10000;
        int m = (dateInt / 100) % 100;
        int d = dateInt % 100;
        var dt = new DateTime(y, m, d).AddDays(addDays);
        return dt.Year * 10000 + dt.Month * 100 + dt.Day;
    }
}

[Serializable]
public class SerializableMarketIntel
{
    public string itemKey;
    public string portKey;
    public float multiplier;
    public int startDateInt;
    public int durationDays;

    public SerializableMarketIntel() { }

    public SerializableMarketIntel(MarketIntelEntry e)
    {
        itemKey = e.itemKey;
        portKey = e.portKey;
        multiplier = e.multiplier;
        startDateInt = e.startDateInt;
        durationDays = e.durationDays;
    }

    public MarketIntelEntry ToEntry()
    {
        return new MarketIntelEntry
        {
            itemKey = itemKey,
            portKey = portKey,
            multiplier = multiplier,
            startDateInt = startDateInt,
            durationDays = durationDays
        };
    }
}
