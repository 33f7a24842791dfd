/*
 * Pairs an unsigned application type id with its subclients list, which starts empty rather than
 * null.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AppType
    {
        public uint id;
        public List<SubClient> subclients = new List<SubClient>();
    }
}
