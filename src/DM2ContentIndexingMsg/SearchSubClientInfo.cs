/*
 * Holds three separate string lists of admin subclients, end user subclients and admin VM clients.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchSubClientInfo
    {
        public List<string> AdminSearchSubClients;
        public List<string> EndUserSearchSubClients;
        public List<string> AdminSearchVmClients;
    }
}
