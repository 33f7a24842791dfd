/*
 * Lists BrowseClient entries; the list is null until set.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class BrowseClientList
    {
        public List<BrowseClient> clients;
    }
}
