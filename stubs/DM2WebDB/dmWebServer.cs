// Stand-in for the management server's web-server tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmWebServer
    {
        public void GetShareFolderInfo(int shareId, ref string shareFolderPath, ref int offset, ref int mode, ref string syncWebFolderName)
        {
            Dictionary<string, string> share = WebDbStore.Find("shareFolder", "id", shareId);
            if (share == null)
                return;
            shareFolderPath = WebDbStore.Str(share, "path");
            offset = WebDbStore.Int(share, "offset");
            mode = WebDbStore.Int(share, "mode");
            syncWebFolderName = WebDbStore.Str(share, "syncWebFolderName");
        }

        /// <summary>Adds the clients to (or removes them from) the subclient's edge-drive black list (edgeBlackList rows).</summary>
        public bool blackListEdgeDriveClients(int subclientId, List<int> clientIds, AppMsg.InfoRetrieval.BlackListOperation operation)
        {
            foreach (int clientId in clientIds)
            {
                if (operation == AppMsg.InfoRetrieval.BlackListOperation.ADD)
                    WebDbStore.Upsert("edgeBlackList", new object[] { "subclientId", subclientId, "clientId", clientId });
                else
                    WebDbStore.Delete("edgeBlackList", "subclientId", subclientId, "clientId", clientId);
            }
            return true;
        }
    }
}
