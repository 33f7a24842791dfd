/*
 * Describes a browsable client by id, name, host name and an int ccn; appTypes starts as an empty
 * list, and so does each AppType's subclients list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class BrowseClient
    {
        public List<AppType> appTypes = new List<AppType>();
        public int ccn;
        public string clientHostName;
        public uint id;
        public string name;
    }
}
