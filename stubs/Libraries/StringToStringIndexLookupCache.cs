// Stand-in for the search library's cached index lookup (SolrSearch.StringToStringIndexLookupCache): values found in the index are kept in a memory cache.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace SolrSearch
{
    public class StringToStringIndexLookupCache
    {
        private static readonly MemoryCache cache = new MemoryCache("StringToStringIndexLookupCache");
        private readonly Func<string, IEnumerable<string>, Dictionary<string, string>> lookup;

        public StringToStringIndexLookupCache(Func<string, IEnumerable<string>, Dictionary<string, string>> lookup)
        {
            this.lookup = lookup;
        }

        /// <summary>The values of the keys: cached ones (under cacheKey) from the cache, the others from the index lookup, which are then cached for 10 idle minutes.</summary>
        public Dictionary<string, string> QueryIndexWithCaching(IEnumerable<string> keys, string fieldName, string cacheKey)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            List<string> missing = new List<string>();
            foreach (string key in keys.Distinct())
            {
                string value = cache.Get(cacheKey + "|" + key) as string;
                if (value != null)
                    values[key] = value;
                else
                    missing.Add(key);
            }
            if (missing.Count == 0)
                return values;
            foreach (KeyValuePair<string, string> found in lookup(fieldName, missing) ?? new Dictionary<string, string>())
            {
                values[found.Key] = found.Value;
                if (found.Value != null)
                    cache.Set(cacheKey + "|" + found.Key, found.Value, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
            }
            return values;
        }
    }
}
