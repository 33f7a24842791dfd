using com.pelvevel.biz.common;
using com.pelvevel.biz.sea;
using DM2WebDB.sea;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using com.pelvevel.biz.com.pelvevel.biz.CentralIndex;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// To handle operations on SECommcell DB.
    /// </summary>
    public class SECommcellHandler
    {
        /// <summary>
        /// Filled both from the cache and by the two worker tasks per partition, which write to it
        /// under a lock during GetWebconsoleUrl; it is kept per instance, so entries carry over
        /// between calls on the same handler.
        /// </summary>
        private Dictionary<int, string> commcellIdWebconsoleUrlMap = new Dictionary<int, string>();

        /// <summary>
        /// GetSECommcell
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="commcellId"> optional CommcellId</param>
        /// <param name="includeBasicInfo">True by default, Only display id, client id, and alias name, otherwise also include, csGUID, CCHostName, flags, sqlInstance, sqlAccessInfo, ProxyClientName, ProxyHostName, ProxyPortNumber</param>
        /// <param name="isFlaReq">Optional. Flag to check origin of api invocation - indexing or search. True if indexing, false for search.</param> 
        /// <returns>list of commcell</returns>
        public DCubeDataContract.SECommcellInfoResp GetSECommcell(int userId, int commcellId, bool includeBasicInfo = true, bool isFlaReq = false)
        {
            string METHOD_NAME = "SECommcell::GetSECommcell";
            DCubeDataContract.SECommcellInfoResp commcellInfoResp = new DCubeDataContract.SECommcellInfoResp();
            try
            {                
                DataTable commcells = new dbCollectionHandler().GetSECommcell(userId, commcellId, isFlaReq);
                if (commcells != null && commcells.Rows.Count > 0)
                {                  
                    DataRow firstRow = commcells.Rows[0];
                    // The error column is optional; when the result set lacks it the rows are
                    // taken as data, and any zero or negative code also counts as success.
                    int errorCode = firstRow.Table.Columns.Contains(dbCollectionHandler.ESECommcell.iSEAdvErrorCode.ToString()) ? firstRow.Field<int>(dbCollectionHandler.ESECommcell.iSEAdvErrorCode.ToString()) : 0;
                    if (errorCode <= 0)
                    {
                        // The list is only created on success, so on an empty result, an error
                        // code or an exception commcellList stays null.
                        commcellInfoResp.commcellList = new List<DCubeDataContract.SECommcell>();
                        foreach (DataRow row in commcells.Rows)
                        {
                            commcellInfoResp.commcellList.Add(populateSECommcell(row, includeBasicInfo));
                        }
                    }
                    else
                    {
                        //Include any error
                        string err = firstRow.Field<string>(dbCollectionHandler.ESECommcell.vcSEAdvErrorMessage.ToString());
                        // On error only the first row's message is reported and no commcell rows
                        // are returned.
                        commcellInfoResp.error = utils.AddMsgError(errorCode, err, METHOD_NAME);
                    }
                }
            }
            catch (Exception x)
            {
                // Exceptions are logged and swallowed, and the caller gets a response with neither
                // list nor error set.
                LogUtil.getLogger().logException(METHOD_NAME, x);
            }

            return commcellInfoResp;
       }

        /// <summary>
        /// Api to retrieve commcell list with webconsole url information.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="commcellId">commcell Id</param>
        /// <returns>commcell list information</returns>
        public DCubeDataContract.SECommcellInfoResp GetSECommcellWithWebconsoleUrl(int userId, int commcellId)
        {
            string METHOD_NAME = "SECommcellHandler:GetSECommcellWithWebconsoleUrl";
            // Stays null if GetSECommcell throws inside the try, so callers must handle a null
            // response.
            DCubeDataContract.SECommcellInfoResp infoResp = null;
            try
            {
                List<DCubeDataContract.SECommcell> commcells = new List<DCubeDataContract.SECommcell>();
                LogUtil.getLogger().DebugLvl(METHOD_NAME, 2, "Retrieve commcell with webconsole url");

                // retrieve all commcells
                infoResp = GetSECommcell(userId, commcellId, false, true);

                
                List<SECommcellDBTask> commcellDBTasks = new List<SECommcellDBTask>();

                // Retrieve webconsole url if not present in cache
                foreach (DCubeDataContract.SECommcell commcell in infoResp.commcellList)
                {
                    // Check if commcell webconsole url is in cache
                    object url = CacheImpl.Get(string.Format("WEBCONSOLE_URL_COMMCELL_{0}", commcell.id));
                    // if yes then fetch it.
                    if (url != null && url is string)
                        commcellIdWebconsoleUrlMap[commcell.id] = url.ToString();
                    // else create db query object which will be further used by parallel task executor.
                    else if (commcell.id != 2)
                    {
                        SECommcellDBTask commcellDBTask = new SECommcellDBTask();
                        commcellDBTask.commcellId = commcell.id;
                        commcellDBTask.sqlAccessInfo = commcell.sqlAccessInfo;
                        commcellDBTask.hostName = commcell.CCHostName;
                        commcellDBTask.sqlInstance = commcell.sqlInstance;
                        commcellDBTasks.Add(commcellDBTask);
                    }
                }

                // Get webconsole url by parallel execution
                if (commcellDBTasks.Any())
                    GetWebconsoleUrl(commcellDBTasks);

                // Construct commcell with webconsole url information
                foreach (DCubeDataContract.SECommcell commcell in infoResp.commcellList)
                {
                    // A fresh object with only id, client id, alias and url is returned, so host,
                    // SQL and credential details from the full query are not passed back to the
                    // caller.
                    DCubeDataContract.SECommcell commc = new DCubeDataContract.SECommcell();
                    commc.id = commcell.id;
                    commc.clientId = commcell.clientId;
                    commc.aliasName = commcell.aliasName;
                    // Leaves WebconsoleUrl null for commcells whose url was neither cached nor
                    // found.
                    commcellIdWebconsoleUrlMap.TryGetValue(commcell.id, out commc.WebconsoleUrl);
                    commcells.Add(commc);
                }

                infoResp.commcellList = commcells;
            }
            catch (Exception x)
            {
                LogUtil.getLogger().logException(METHOD_NAME, x);
            }

            return infoResp;
        }

        /// <summary>
        /// To populate SECommcell
        /// </summary>
        private DCubeDataContract.SECommcell populateSECommcell(DataRow row, bool includeBasicInfo)
        {
            if (row == null)
            {
                return null;
            }

            DCubeDataContract.SECommcell commcell = new DCubeDataContract.SECommcell
            {
                id = row.Field<Int32?>(dbCollectionHandler.ESECommcell.iID.ToString()) ?? 0,
                clientId = row.Field<Int32?>(dbCollectionHandler.ESECommcell.iClientId.ToString()) ?? 0,
                aliasName = (row.Field<String>(dbCollectionHandler.ESECommcell.vcCommcellAlias.ToString()))                
            };

            if (!includeBasicInfo)
            {
                commcell.CCHostName = (row.Field<String>(dbCollectionHandler.ESECommcell.vcCCHostName.ToString()));
                commcell.csGUID = row.Field<String>(dbCollectionHandler.ESECommcell.vcCommcellGUID.ToString());
                commcell.flags = row.Field<Int32?>(dbCollectionHandler.ESECommcell.iFlags.ToString()) ?? 0;
                commcell.sqlInstance = (row.Field<String>(dbCollectionHandler.ESECommcell.vcSqlInstance.ToString()));
                commcell.sqlAccessInfo = (row.Field<String>(dbCollectionHandler.ESECommcell.vcSqlAccessInfo.ToString()));
                commcell.ProxyClientName = (row.Field<String>(dbCollectionHandler.ESECommcell.vcProxyClientName.ToString()));
                commcell.ProxyHostName = (row.Field<String>(dbCollectionHandler.ESECommcell.vcProxyHostName.ToString()));
                commcell.ProxyPortNumber = row.Field<Int32?>(dbCollectionHandler.ESECommcell.iProxyPortNumber.ToString()) ?? 0;
                commcell.RemoteRegistered = row.Field<Int32?>(dbCollectionHandler.ESECommcell.iIsRemoteConfigured.ToString()) ?? 0;
            }

            return commcell;
       }

        /// <summary>
        /// Get webconsole url.
        /// </summary>
        /// <param name="commcellDb">Data Object containing commcell information.</param>
        private void GetWebconsoleUrl(List<SECommcellDBTask> commcellDb)
        {
            // Each partition gets one producer and one consumer joined by its own bounded buffer,
            // so partitions are processed independently.
            List<Task> taskList = new List<Task>();
            int singleChunkSize = 20;
            int parallismDegree = 2;

            var allPartitions = commcellDb.Partition(parallismDegree);   
 
            foreach (List<SECommcellDBTask> eachPartition in allPartitions)
            {
                // The producer adds the whole partition as a single list, so the capacity of 20
                // lists is never reached here.
                BlockingCollection<List<SECommcellDBTask>> buffer1 = new BlockingCollection<List<SECommcellDBTask>>(singleChunkSize);
                // LongRunning gives each task its own thread, since the consumer blocks on the
                // buffer and the database calls block too.
                TaskFactory tf1 = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
                taskList.Add(tf1.StartNew(() => RetrieveUsernamePassword(buffer1, eachPartition)));
                taskList.Add(tf1.StartNew(() => ConnectToDB(buffer1)));
            }

            // Blocks until every partition is done, so the url map is complete before the caller
            // reads it.
            Task.WaitAll(taskList.ToArray());
        }

        /// <summary>
        /// Retrieves username, password associated with commcell DB
        /// </summary>
        /// <param name="output">Output structure</param>
        /// <param name="commcellDb">Associated commcell DB</param>
        private void RetrieveUsernamePassword(BlockingCollection<List<SECommcellDBTask>> output, List<SECommcellDBTask> commcellDb)
        {
            string METHOD_NAME = "SECommcellHandler:RetrieveUsernamePassword";
            try
            {
                // Retrieve username and password
                foreach (SECommcellDBTask db in commcellDb)
                {
                    // Credentials are parsed from the stored access info together with host and
                    // instance; a missing username or password key throws and stops the rest of
                    // this partition.
                    Dictionary<string, string> parsedCommcellDetails = SEACommonUtils.GetPopulatedCommcellDetails(
                        db.sqlAccessInfo, db.hostName, db.sqlInstance);

                    db.username = parsedCommcellDetails["username"];
                    db.password = parsedCommcellDetails["password"];
                    // Builds a SqlClient connection string of the form
                    // server=host\instance;database=commserv;uid=...;pwd=...; with the password
                    // decrypted.
                    db.url = "server=" + db.hostName + "\\" + db.sqlInstance + ";database=commserv;uid=" + db.username + ";pwd=" + DM2WebLib.dmConf.GetDecryptedPassword(db.password) + ";";
                }
            }
            catch (Exception x)
            {
                LogUtil.getLogger().logException(METHOD_NAME, x);
            }
            finally
            {
                // Runs even after a failure so the consumer always receives the partition and its
                // consuming loop ends; items processed before the failure already have a url and
                // are still queried.
                output.Add(commcellDb);
                output.CompleteAdding();
            }
        }

        /// <summary>
        /// Connect to DB to retrieve webconsole url information.
        /// </summary>
        /// <param name="output">Input structure</param>
        private void ConnectToDB(BlockingCollection<List<SECommcellDBTask>> output)
        {
            string METHOD_NAME = "SECommcellHandler:ConnectToDB";
            // Ends once the producer calls CompleteAdding and the buffer is drained.
            foreach (List<SECommcellDBTask> db in output.GetConsumingEnumerable())
            {
                foreach (SECommcellDBTask task in db)
                {
                    // A blank url means credential retrieval failed or never reached this item, so
                    // it is skipped.
                    if (!string.IsNullOrWhiteSpace(task.url))
                    {
                        try
                        {
                            DataTable dataTable = new dbCollectionHandler().GetWebconsoleUrl(task.url);

                            if (dataTable != null && dataTable.Rows.Count > 0)
                            {
                                string webconsoleUrl = dataTable.Rows[0].Field<string>("value") ?? string.Empty;

                                if (!string.IsNullOrEmpty(webconsoleUrl))
                                {
                                    int index = webconsoleUrl.IndexOf("webconsole/");
                                    index += 11;
                                    webconsoleUrl = webconsoleUrl.Substring(0, index);
                                    lock (commcellIdWebconsoleUrlMap)
                                    {
                                        commcellIdWebconsoleUrlMap[task.commcellId] = webconsoleUrl;
                                    }

                                    // Populate cache with webconsole url information for quicker retrieval for future calls.
                                    CacheImpl.Add(string.Format("WEBCONSOLE_URL_COMMCELL_{0}", task.commcellId), webconsoleUrl);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            LogUtil.getLogger().logException(METHOD_NAME, x);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private class for parallel Task distribution
        /// </summary>
        private class SECommcellDBTask
        {
            public int commcellId;
            public string sqlAccessInfo, sqlInstance, username, password, hostName, url;
        }
    }
}
