/*
 * Returns the browsed path and the items found under it.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class MachineBrowseResp
    {
        public string path;
        public List<MachineBrowseItem> browseItems;
    }
}
