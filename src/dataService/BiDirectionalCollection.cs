using System.Collections.Generic;

namespace com.pelvevel.biz.dataService
{
    /// <summary>
    /// Pairs of keys and values where a key may stand with several values, looked up by key.
    /// </summary>
    public class BiDirectionalCollection<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<KeyValuePair<TKey, TValue>>> byKey = new Dictionary<TKey, List<KeyValuePair<TKey, TValue>>>();

        public void Add(TKey key, TValue value)
        {
            List<KeyValuePair<TKey, TValue>> pairs;
            if (!byKey.TryGetValue(key, out pairs))
            {
                pairs = new List<KeyValuePair<TKey, TValue>>();
                byKey[key] = pairs;
            }
            pairs.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        /// <summary>
        /// The pairs of the key in the order they were added; null where the key has none.
        /// </summary>
        public List<KeyValuePair<TKey, TValue>> FindByKey(TKey key)
        {
            List<KeyValuePair<TKey, TValue>> pairs;
            return byKey.TryGetValue(key, out pairs) ? new List<KeyValuePair<TKey, TValue>>(pairs) : null;
        }
    }
}
