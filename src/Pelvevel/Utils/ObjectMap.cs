using System.Collections.Concurrent;

namespace Pelvevel.Utils
{
    /// <summary>
    /// Process-wide map of objects kept under an id (e.g. extra data of a query refinement).
    /// </summary>
    public class ObjectMap
    {
        private static readonly ObjectMap instance = new ObjectMap();
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        public static ObjectMap Instance()
        {
            return instance;
        }

        /// <summary>Null when nothing is kept under the id.</summary>
        public object GetItem(string id)
        {
            object item;
            return id != null && items.TryGetValue(id, out item) ? item : null;
        }
    }
}
