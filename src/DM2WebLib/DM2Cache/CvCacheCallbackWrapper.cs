using System;

namespace DM2WebLib.DM2Cache
{
    /// <summary>
    /// Why an entry left the cache, as passed to the removal callbacks of CacheImpl.
    /// </summary>
    public static class CvCacheCallbackWrapper
    {
        public enum CvCacheRemovedReason
        {
            Removed = 1,
            Expired = 2,
            Underused = 3,
            DependencyChanged = 4
        }

        public delegate void CvCacheItemRemovedCallback(object key, object value, CvCacheRemovedReason reason);
    }
}
