// Stand-in for the Unity engine: Localization (string tables per locale under Resources/Localization, LocalizedString, the selected locale).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>Data JSON: {"TableReference":"Items","TableEntryReference":"X_Name"}.</summary>
    [Serializable]
    public class LocalizedString
    {
        public string TableReference;
        public string TableEntryReference;

        public LocalizedString(string tableReference, string tableEntryReference)
        {
            TableReference = tableReference;
            TableEntryReference = tableEntryReference;
        }

        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);
    }

    /// <summary>Its name is the locale code ("zh-CN", "en").</summary>
    public class Locale : Object { }

    /// <summary>Lookups complete at once.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        public bool IsDone => true;
        public TObject Result { get; internal set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
        public static Locale SelectedLocale { get; set; } = AvailableLocales.locales[0];

        internal static void Reset()
        {
            SelectedLocale = AvailableLocales.locales[0];
            StringTables.Clear();
        }
    }

    public class LocalesProvider
    {
        internal readonly Locale[] locales = { new Locale { name = "zh-CN" }, new Locale { name = "en" } };

        /// <summary>Null for a code that is not available.</summary>
        public Locale GetLocale(string code) => Array.Find(locales, l => l.name == code);
    }

    public class LocalizedStringDatabase
    {
        /// <summary>The entry in the selected locale's table; a missing entry or table gives the key back.</summary>
        public string GetLocalizedString(string tableName, string entryKey) =>
            StringTables.Get((LocalizationSettings.SelectedLocale ?? LocalizationSettings.AvailableLocales.locales[0]).name, tableName, entryKey);

        /// <summary>With arguments, "{0}"-style placeholders are filled in.</summary>
        public string GetLocalizedString(string tableReference, string tableEntryReference, params object[] arguments)
        {
            string text = GetLocalizedString(tableReference, tableEntryReference);
            return arguments.Length > 0 ? string.Format(text, arguments) : text;
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(string tableReference, string tableEntryReference) =>
            new AsyncOperationHandle<string> { Result = GetLocalizedString(tableReference, tableEntryReference) };
    }
}

namespace UnityEngine.Localization.Tables
{
    /// <summary>Resources/Localization/&lt;locale&gt;/&lt;Table&gt;.json, a flat {"Key":"Text"} object, read once.</summary>
    internal static class StringTables
    {
        private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

        internal static string Get(string locale, string table, string key)
        {
            string id = locale + "/" + table;
            if (!tables.TryGetValue(id, out var entries))
            {
                string file = Path.Combine(EngineHost.ResourcesRoot, "Localization", locale, table + ".json");
                tables[id] = entries = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
            }
            return key != null && entries.TryGetValue(key, out var text) ? text : key ?? "";
        }

        internal static void Clear() => tables.Clear();
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    // The scripts import this namespace but use none of its types; this keeps the namespace in existence.
    internal static class Unused { }
}
