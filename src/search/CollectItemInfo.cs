using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using DM2WebLib;
using System.Collections.Concurrent;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Internal class used to map the operation name and the items that need to be processed
    /// </summary>
    class CollectItemInfo
    {
        internal string itemPath;
        internal List<CollectOperation> opTypes;
        /// <summary>
        /// True only for the same path, compared case-sensitively and ordinally, when both a delete
        /// and a replace were recorded for it. A null opTypes gives false.
        /// </summary>
        internal bool IsRecreatedItem(string path)
        {
            return (String.Equals(path, this.itemPath) && this.opTypes != null &&
                    this.opTypes.Contains(CollectOperation.DeleteItems) &&
                    this.opTypes.Contains(CollectOperation.ReplaceItems));
        }
    }
}
