/*
 * Holds a list of download items.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GDownLoadItems
    {
        public List<GDownLoadItem> items;
    }
}
