/*
 * Gets and sets named string properties in the custom property lists of two result item types, the
 * indexing message type and its data-contract counterpart, with the same rules for both. Names
 * match case-insensitively. Getters take the first match and fall back to the caller's default.
 * Setters create missing lists, then replace every earlier entry of the name with one new entry at
 * the end. The flag checks read the data-contract properties back as booleans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace DM2WebLib.CustomGen
{
    /// <summary>Named properties of a result item, kept in its custom properties.</summary>
    public static class CustomPropertyHelper
    {
        public static string getProp(GResultItem item, string name, string defaultValue)
        {
            // A null item, a missing property list or an absent name gives the default; a present
            // entry returns its value even when that value is null.
            NameValueMap property = item == null || item.customProperties == null || item.customProperties.nameValues == null ? null
                : item.customProperties.nameValues.FirstOrDefault(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase));
            return property == null ? defaultValue : property.value;
        }

        /// <summary>Sets the property, replacing an earlier value of the same name.</summary>
        public static void setProperty(string name, GResultItem item, string value)
        {
            if (item.customProperties == null)
                item.customProperties = new NameValueMaps();
            if (item.customProperties.nameValues == null)
                item.customProperties.nameValues = new List<NameValueMap>();
            // Removing all matches first means a name stored twice by other code still ends up
            // with a single entry.
            item.customProperties.nameValues.RemoveAll(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase));
            item.customProperties.nameValues.Add(new NameValueMap { name = name, value = value });
        }

        public static string getProp(DM2ContentIndexingDataContract.GResultItem item, string name, string defaultValue)
        {
            DM2ContentIndexingDataContract.NameValueMap property = item == null || item.customProperties == null || item.customProperties.nameValues == null ? null
                : item.customProperties.nameValues.FirstOrDefault(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase));
            return property == null ? defaultValue : property.value;
        }

        /// <summary>Sets the property of a data-contract result item, replacing an earlier value of the same name.</summary>
        public static void setProperty(string name, DM2ContentIndexingDataContract.GResultItem item, object value)
        {
            if (item.customProperties == null)
                item.customProperties = new DM2ContentIndexingDataContract.NameValueMaps();
            if (item.customProperties.nameValues == null)
                item.customProperties.nameValues = new List<DM2ContentIndexingDataContract.NameValueMap>();
            item.customProperties.nameValues.RemoveAll(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase));
            // Convert.ToString turns a bool true into "True", which isFlagSet reads back as true;
            // a null value is stored as an empty string.
            item.customProperties.nameValues.Add(new DM2ContentIndexingDataContract.NameValueMap { name = name, value = Convert.ToString(value) });
        }

        public static void setResultItemProperty(string name, GResultItem item, string value)
        {
            // Forwards to setProperty, so earlier entries of the name are replaced here too.
            setProperty(name, item, value);
        }

        private static bool isFlagSet(DM2ContentIndexingDataContract.GResultItem item, string name)
        {
            bool flag;
            // Missing, null or unparsable text counts as false; only text that bool.TryParse reads
            // as true sets the flag.
            return bool.TryParse(getProp(item, name, null), out flag) && flag;
        }

        public static bool isStubFlagSet(DM2ContentIndexingDataContract.GResultItem item) { return isFlagSet(item, "IsStub"); }
        public static bool isLookupSuccess(DM2ContentIndexingDataContract.GResultItem item) { return isFlagSet(item, "IsLookupSuccess"); }
        public static bool isExtentBackupFlagSet(DM2ContentIndexingDataContract.GResultItem item) { return isFlagSet(item, "IsExtentBackup"); }
    }
}
