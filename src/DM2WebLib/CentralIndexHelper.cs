/*
 * Reads and writes named properties in the name-value list of an index item's custom properties.
 * Names match case-insensitively. Lookups take the first match and accept a null item or missing
 * lists. Every writer goes through Properties, which creates those lists on first use, so writers
 * need a non-null item. Replacing writers call clearProp first, which keeps at most one entry per
 * name. addProp without replace appends beside earlier entries, and getProp then still returns the
 * earliest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DM2WebLib
{
    /// <summary>Named properties of an index item, kept in its custom properties.</summary>
    public static class CentralIndexHelper
    {
        /// <summary>
        /// Null entries in the list never match; a null name matches entries whose name is also
        /// null, since string.Equals treats two nulls as equal.
        /// </summary>
        private static bool Named(AppMsg.NameValueMap map, string name)
        {
            return map != null && string.Equals(map.name, name, StringComparison.OrdinalIgnoreCase);
        }

        public static string getProp(AppMsg.NameValueMaps properties, string name, string defaultValue = null)
        {
            AppMsg.NameValueMap map = properties == null || properties.nameValues == null ? null : properties.nameValues.FirstOrDefault(m => Named(m, name));
            return map == null ? defaultValue : map.value;
        }

        public static string getProp(AppMsg.CVCentralIndexItem item, string name, string defaultValue = null)
        {
            return getProp(item == null ? null : item.customProperties, name, defaultValue);
        }

        private static List<AppMsg.NameValueMap> Properties(AppMsg.CVCentralIndexItem item)
        {
            if (item.customProperties == null)
                item.customProperties = new AppMsg.NameValueMaps();
            if (item.customProperties.nameValues == null)
                item.customProperties.nameValues = new List<AppMsg.NameValueMap>();
            return item.customProperties.nameValues;
        }

        /// <summary>Adds the property; where replace, earlier values of the name go first.</summary>
        public static void addProp(AppMsg.CVCentralIndexItem item, string name, string value, bool replace = true)
        {
            if (replace)
                clearProp(item, name);
            Properties(item).Add(new AppMsg.NameValueMap { name = name, value = value });
        }

        public static void setProp(AppMsg.CVCentralIndexItem item, string name, string value)
        {
            addProp(item, name, value, true);
        }

        public static void setProp(AppMsg.CVCentralIndexItem item, string name, List<string> values)
        {
            clearProp(item, name);
            // This entry carries the list in values, not a single value, and replaces every
            // earlier entry of the name just like the single-value overload.
            Properties(item).Add(new AppMsg.NameValueMap { name = name, values = values });
        }

        public static void clearProp(AppMsg.CVCentralIndexItem item, string name)
        {
            Properties(item).RemoveAll(m => Named(m, name));
        }
    }
}
