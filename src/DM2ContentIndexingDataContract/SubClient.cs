/*
 * A subclient's id, name and content list; content starts empty, not null.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class SubClient
    {
        public List<string> content = new List<string>();
        public int id;
        public string name;
    }
}
