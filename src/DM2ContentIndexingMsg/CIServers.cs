/*
 * Wraps a list of CIServer entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CIServers
    {
        public List<CIServer> listOfCIServer;
    }
}
