using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public static class SearchListExtensions
    {
        /// <summary>
        /// Adds the items where there are any; a null list of items adds nothing.
        /// </summary>
        public static void AddSafeRange<T>(this List<T> list, IEnumerable<T> items)
        {
            if (items != null)
            {
                list.AddRange(items);
            }
        }

        /// <summary>
        /// True where every server holds the second version of the schema.
        /// </summary>
        public static bool IsV2Schema(this List<CIServer> servers)
        {
            return servers.All(server => server.schemaVersion == 2);
        }

        /// <summary>
        /// True where every server names the collection it serves.
        /// </summary>
        public static bool HasCollectionName(this List<CIServer> servers)
        {
            return servers.All(server => server.collections != null && server.collections.Any(c => !string.IsNullOrEmpty(c)));
        }

        public static bool IsParamPresent(this List<SearchParameters> parameters, string name)
        {
            return Find(parameters, name) != null;
        }

        /// <summary>
        /// The parameter's value as a flag; false where it is missing or no flag.
        /// </summary>
        public static bool GetParamBoolValue(this List<SearchParameters> parameters, string name)
        {
            bool value;
            return bool.TryParse(Find(parameters, name)?.value, out value) && value;
        }

        /// <summary>
        /// Adds the property; an existing property of the name is replaced where overwrite, else kept.
        /// </summary>
        public static void addProp(this List<NameValueMap> properties, string name, string value, bool overwrite)
        {
            if (properties.Any(p => p.name == name))
            {
                if (!overwrite)
                {
                    return;
                }
                properties.RemoveAll(p => p.name == name);
            }
            properties.Add(new NameValueMap { name = name, value = value });
        }

        private static SearchParameters Find(List<SearchParameters> parameters, string name)
        {
            return parameters.FirstOrDefault(p => p != null && string.Equals(p.param, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
