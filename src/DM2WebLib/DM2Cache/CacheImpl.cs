/*
 * Keeps application values in one named MemoryCache, keyed by an entity name and a key joined with
 * a control-character separator. Every add path goes through Set, which builds the expiry policy,
 * wraps an optional removal callback and stores nulls as DBNull. Every read path goes through
 * Get(key, string), which turns DBNull back into null. A null entity stands for GENERAL, so the
 * overloads without an entity share that space. RemoveEntity clears a whole entity by its key
 * prefix.
 */
using System;
using System.Linq;
using System.Runtime.Caching;

namespace DM2WebLib.DM2Cache
{
    /// <summary>
    /// In-process cache of the web back end. Entries live under an entity (a CacheEntity or a custom
    /// entity name, e.g. a user guid) and a key; they expire after an absolute or a sliding time and
    /// may name a callback that runs when they leave the cache.
    /// </summary>
    public static class CacheImpl
    {
        public enum CacheEntity
        {
            GENERAL,
            AppLevel,
            CISERVER,
            SchemaInfo,
            AnalyticsCacheEntity,
            eDCubeTypeList,
            REQUESTTYPE_SYS_ENTITY1,
            PROFILE_TAB_ID,
            EDiscoveryTaskPermission,
            EDGE_MONITOR_LOG,
            DM2BizLayerCache,
            CvMessagingEventsManager,
            WA_SITEGUID_TO_CLIENT_MAP,
            UserPreferences,
            USER_TAGS,
            Query,
            MBX_GUID_FROM_LASTVALIDITEM,
            Language,
            ENT,
            DM2CmdActions,
            DATA_SERVICE_IMPL,
            CvSearchResponseStreamReader,
            BrowseQuery,
            BackupSet,
            Analytics,
            ADObject,
            USERINFO,
            LOCAL_USERINFO,
            DMCacheEntity,
            CACHE_ENTITY_REGISTRY,
            EDiscoveryFieldInfo
        }

        /// <summary>
        /// Joins entity and key; entity names must not contain it, or one entity's prefix could
        /// match keys of another.
        /// </summary>
        private const char Separator = '\u0001';
        private static readonly MemoryCache cache = new MemoryCache("DM2WebLibCache");

        private static int DefaultExpirySeconds
        {
            // Read from configuration on each call, so a changed setting applies to later
            // additions; 1800 seconds is 30 minutes.
            get { return dmConf.GetGenericIntVal("CacheDefaultExpiryInSec", 1800); }
        }

        private static string EntityKey(string key, string entity)
        {
            return (entity ?? CacheEntity.GENERAL.ToString()) + Separator + key;
        }

        private static void Set(string key, object value, string entity, int absoluteSeconds, int slidingSeconds,
            CvCacheCallbackWrapper.CvCacheItemRemovedCallback callback)
        {
            CacheItemPolicy policy = new CacheItemPolicy();
            // Sliding expiry takes precedence: with both times above zero only the sliding one is
            // used, and with neither the policy keeps its default of no time-based expiry.
            if (slidingSeconds > 0)
                policy.SlidingExpiration = TimeSpan.FromSeconds(slidingSeconds);
            else if (absoluteSeconds > 0)
                policy.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(absoluteSeconds);
            if (callback != null)
                policy.RemovedCallback = args => callback(key, args.CacheItem.Value, ToReason(args.RemovedReason));
            // MemoryCache refuses null values, so null is stored as DBNull; Set replaces any
            // existing entry under the same composite key.
            cache.Set(EntityKey(key, entity), value ?? DBNull.Value, policy);
        }

        private static CvCacheCallbackWrapper.CvCacheRemovedReason ToReason(CacheEntryRemovedReason reason)
        {
            switch (reason)
            {
                case CacheEntryRemovedReason.Expired:
                    return CvCacheCallbackWrapper.CvCacheRemovedReason.Expired;
                case CacheEntryRemovedReason.Evicted:
                    // Evictions under memory pressure are reported as Underused; explicit
                    // removals, replacements and any other reason map to Removed.
                    return CvCacheCallbackWrapper.CvCacheRemovedReason.Underused;
                case CacheEntryRemovedReason.ChangeMonitorChanged:
                    return CvCacheCallbackWrapper.CvCacheRemovedReason.DependencyChanged;
                default:
                    return CvCacheCallbackWrapper.CvCacheRemovedReason.Removed;
            }
        }

        public static void Add(string key, object value)
        {
            Set(key, value, null, DefaultExpirySeconds, 0, null);
        }

        public static void Add(string key, object value, CacheEntity entity)
        {
            Set(key, value, entity.ToString(), DefaultExpirySeconds, 0, null);
        }

        public static void AddWithNoExpiration(string key, object value)
        {
            // Zero for both times means the entry gets no time-based expiry.
            Set(key, value, null, 0, 0, null);
        }

        public static void AddWithExpiry(string key, object value, CacheEntity entity)
        {
            // Uses the same default expiry as Add with an entity.
            Set(key, value, entity.ToString(), DefaultExpirySeconds, 0, null);
        }

        public static void AddWithExpiry(string key, object value, CacheEntity entity, int absoluteSeconds, int slidingSeconds = 0)
        {
            Set(key, value, entity.ToString(), absoluteSeconds, slidingSeconds, null);
        }

        public static void AddToCustomEntity(string key, object value, string customEntity)
        {
            Set(key, value, customEntity, DefaultExpirySeconds, 0, null);
        }

        public static void AddToCustomEntity(string key, object value, string customEntity, int absoluteSeconds, int slidingSeconds,
            CvCacheCallbackWrapper.CvCacheItemRemovedCallback callback)
        {
            Set(key, value, customEntity, absoluteSeconds, slidingSeconds, callback);
        }

        public static void AddToCustomEntityWithExpiry(string key, object value, string customEntity, int absoluteSeconds, int slidingSeconds)
        {
            Set(key, value, customEntity, absoluteSeconds, slidingSeconds, null);
        }

        public static object Get(string key)
        {
            return Get(key, (string)null);
        }

        public static object Get(string key, CacheEntity entity)
        {
            return Get(key, entity.ToString());
        }

        public static object Get(string key, string customEntity)
        {
            object value = cache.Get(EntityKey(key, customEntity));
            // A cached null and a missing entry both come back as null, so callers cannot tell
            // them apart.
            return value is DBNull ? null : value;
        }

        /// <summary>The cached flag, or null where nothing (or no flag) is cached.</summary>
        public static bool? GetBool(string key, string customEntity)
        {
            object value = Get(key, customEntity);
            bool flag;
            // A stored bool true reads as "True" and parses; a value whose text is not a boolean,
            // such as "yes", gives null just like a missing entry.
            return value != null && bool.TryParse(value.ToString(), out flag) ? flag : (bool?)null;
        }

        public static bool GetBoolDef(string key, bool defaultValue)
        {
            // Looks only in the GENERAL entity.
            return GetBool(key, null) ?? defaultValue;
        }

        /// <summary>Removes the entry of the general entity, and every entry of the custom entity of that name.</summary>
        public static void Remove(string key)
        {
            // The key is also taken as an entity name: Remove("USERINFO") drops the GENERAL entry
            // named USERINFO and every entry stored under the USERINFO entity.
            cache.Remove(EntityKey(key, null));
            RemoveEntity(key);
        }

        public static void Remove(string key, CacheEntity entity)
        {
            Remove(key, entity.ToString());
        }

        public static void Remove(string key, string customEntity)
        {
            cache.Remove(EntityKey(key, customEntity));
        }

        public static void RemoveEntity(CacheEntity entity)
        {
            RemoveEntity(entity.ToString());
        }

        private static void RemoveEntity(string entity)
        {
            // The trailing separator stops entity "User" from matching keys of "UserPreferences".
            string prefix = entity + Separator;
            // Keys are copied to a list before any removal, so the cache is not changed while it
            // is being enumerated; the scan visits every entry in the cache.
            foreach (string cacheKey in cache.Select(e => e.Key).Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                cache.Remove(cacheKey);
        }
    }
}
