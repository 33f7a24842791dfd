/*
 * Groups the browse clients that share one app type name.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class BrowseClientGroup
    {
        public string appTypeName;
        public List<CVBrowseClient> clients;
    }
}
