using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Item list paired with an int array of index server client ids.
    /// </summary>
    public class CVCentralIndexItems
    {
        public List<CVCentralIndexItem> items;
        public int[] indexServerClientIds;
    }
}
