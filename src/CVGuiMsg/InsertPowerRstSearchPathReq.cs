/*
 * Collects the search paths to insert for one long search id, creating the paths list on the first
 * add.
 */
using System.Collections.Generic;

namespace CVGuiMsg
{
    public class InsertPowerRstSearchPathReq
    {
        public long searchId;
        public List<PowerRstSearchItem> paths;

        public void AddRestoreItem(PowerRstSearchItem item)
        {
            // paths starts out null and is only created here, so code that reads paths directly
            // must still handle null when nothing was added; a null item is added as it stands.
            if (paths == null)
            {
                paths = new List<PowerRstSearchItem>();
            }
            paths.Add(item);
        }
    }
}
