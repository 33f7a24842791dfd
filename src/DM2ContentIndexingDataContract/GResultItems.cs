/*
 * Holds a list of result items; search replies, downloads, container operations and index sync
 * requests all reuse it.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GResultItems
    {
        public List<GResultItem> resultItem;
    }
}
