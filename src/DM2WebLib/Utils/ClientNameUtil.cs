using System;
using System.Collections.Concurrent;

namespace DM2WebLib.Utils
{
    /// <summary>
    /// Client names by id and ids by name. A missing id is reported to the registered callback,
    /// which may load it (addEntry) before the lookup is tried again.
    /// </summary>
    public static class ClientNameUtil
    {
        public delegate void ClientCallback(int clientId);

        private static readonly ConcurrentDictionary<uint, string> namesById = new ConcurrentDictionary<uint, string>();
        private static readonly ConcurrentDictionary<string, uint> idsByName = new ConcurrentDictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private static ClientCallback callback;

        public static void RegisterClientCallback(ClientCallback clientCallback)
        {
            callback = clientCallback;
        }

        public static void addEntry(string clientName, uint clientId, string clientGuid)
        {
            namesById[clientId] = clientName;
            idsByName[clientName] = clientId;
        }

        /// <summary>The client's name, or empty where neither the map nor the callback knows it.</summary>
        public static string getClientName(uint clientId)
        {
            string name;
            if (!namesById.TryGetValue(clientId, out name) && callback != null)
            {
                callback((int)clientId);
                namesById.TryGetValue(clientId, out name);
            }
            return name ?? string.Empty;
        }

        public static uint getClientId(string clientName)
        {
            uint id;
            return clientName != null && idsByName.TryGetValue(clientName, out id) ? id : 0;
        }
    }
}
