/*
 * Turns the flat rows of the object-server query into a tree of browse clients, each holding app
 * types, each holding subclients, each holding a list of content strings. GetObjectServers walks
 * the rows in order. For each row it looks for a matching client, then app type, then subclient.
 * It builds only the first missing level and everything below it through the private Create
 * helpers. Rows that share every key collapse into one subclient whose content list grows by one
 * entry per row.
 */
using System;
using System.Collections.Generic;
using static DM2WebDB.dmInterface;
using DM2WebDB;
using DM2WebLib;
using System.Data;

using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.objectServer
{
    public class ObjectServer
    {
        /// <summary>
        /// Returns an empty client list, not null, when the query gives null or no rows. Matching
        /// is a linear scan at every level. For example, rows (client A, app 1, sub 5, "x") and
        /// (client A, app 1, sub 5, "y") give one client with one app type and one subclient whose
        /// content is ["x","y"]. A third row (client A, app 2, sub 5, "z") adds a second app type
        /// under the same client.
        /// </summary>
        public BrowseClientList GetObjectServers(string userGuid, int serviceType)
        {
            DataTable table = dmObjectServer.instance().GetObjectServers(userGuid, serviceType);
            
            BrowseClientList bcList = new BrowseClientList();            
            bcList.clients = new List<BrowseClient>();

            if (table != null && table.Rows != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    // These casts unbox the column values directly, so they throw
                    // InvalidCastException when a value is DBNull or of another numeric type. The
                    // string columns go through ToString instead, which turns DBNull into an empty
                    // string.
                    int ccn = (int)row[dmObjectServer.Columns_GetObjectServers.ccn.ToString()];
                    uint id = (uint)row[dmObjectServer.Columns_GetObjectServers.id.ToString()];
                    string name = row[dmObjectServer.Columns_GetObjectServers.name.ToString()].ToString();
                    string clientHostName = row[dmObjectServer.Columns_GetObjectServers.clientHostName.ToString()].ToString();

                    // appType
                    uint newAppTypeId = (uint)row[dmObjectServer.Columns_GetObjectServers.appTypeId.ToString()];

                    // subclient
                    int newSubId = (int)row[dmObjectServer.Columns_GetObjectServers.suid.ToString()];
                    string newSubName = row[dmObjectServer.Columns_GetObjectServers.subName.ToString()].ToString();
                    
                    // content
                    string newContent = row[dmObjectServer.Columns_GetObjectServers.content.ToString()].ToString();

                    bool browseClientExists = false;
                    foreach (BrowseClient bc in bcList.clients)
                    {
                        // A client is matched on all four of ccn, id, name and host name, so a row
                        // that differs in any one of them starts a separate client.
                        if (bc.ccn == ccn && bc.id == id && bc.name.Equals(name) && bc.clientHostName.Equals(clientHostName))
                        {
                            browseClientExists = true;
                            bool appTypeExists = false;
                            foreach (AppType at in bc.appTypes)
                            {
                                if (at.id == newAppTypeId)
                                {
                                    appTypeExists = true;
                                    bool subFound = false;
                                    //if appTypeExists, add sub to it
                                    foreach (SubClient sc in at.subclients)
                                    {
                                        // Subclients match on id and on a culture-sensitive
                                        // CompareTo of the name, while clients compare names with
                                        // Equals.
                                        if (sc.id == newSubId && sc.name.CompareTo(newSubName) == 0)
                                        {
                                            subFound = true;
                                            sc.content.Add(newContent);
                                            break;
                                        }                                                                
                                    }
                                    // Once the content has been appended, this leaves the app-type
                                    // loop, and the appTypeExists check below then leaves the
                                    // client loop.
                                    if (subFound)
                                    {
                                        break;
                                    }

                                    //sub did not exist: new 
                                    at.subclients.Add(CreateSubClient(newSubId, newSubName, newContent));
                                    break;
                                }
                            }
                            if (appTypeExists)
                            {
                                break;
                            }                            
                            //second step: if sub and apptype not found, create it and add. 
                            bc.appTypes.Add(CreateAppType(newAppTypeId, CreateSubClient(newSubId, newSubName, newContent)));
                            // Stops at the first matching client, so each row is attached to
                            // exactly one client.
                            break;
                        }
                    }

                    // first step: if BrowseClient, apptype, sub don't exist create and add
                    if (!browseClientExists)
                    {
                        // No client matched, so all three levels are built fresh from this row.
                        bcList.clients.Add(CreateBrowseClient(ccn, id, name, clientHostName, CreateAppType(newAppTypeId, CreateSubClient(newSubId, newSubName, newContent))));
                    }

                }
            }

            return bcList;
        }

        /// <summary>
        /// Starts the subclient's content list with this row's content; later rows for the same
        /// subclient append to it in GetObjectServers.
        /// </summary>
        private SubClient CreateSubClient(int newSubId, string newSubName, string newContent)
        {
            SubClient newSubClient = new SubClient();
            newSubClient.id = newSubId;
            newSubClient.name = newSubName;
            newSubClient.content.Add(newContent);
            return newSubClient;
        }

        /// <summary>
        /// Wraps a single subclient in a new app type. The appTypeId column value becomes the app
        /// type's id.
        /// </summary>
        private AppType CreateAppType(uint newAppTypeId, SubClient newSubClient)
        {
            AppType newAppType = new AppType();
            newAppType.id = newAppTypeId;
            newAppType.subclients.Add(newSubClient);
            return newAppType;
        }

        /// <summary>
        /// Builds a client holding the one app type built for the row that first introduced it.
        /// </summary>
        private BrowseClient CreateBrowseClient(int newCcn, uint newId, string newName, string newClientHostName, AppType newAppType)
        {
            BrowseClient bc = new BrowseClient();
            bc.ccn = newCcn;
            bc.id = newId;
            bc.name = newName;
            bc.clientHostName = newClientHostName;
            bc.appTypes.Add(newAppType);
            return bc;
        }

    }
}
