/*
 * Serves e-discovery browse requests for a logged-in user. Browse stores the request, dispatches
 * on its browse type to an abstract per-kind method or to the shared backed-up browse, and turns
 * any exception into an error code on the response. The backed-up path first resolves the
 * subclients of a client, or of every client in a client group, through XML requests to the
 * database layer. It then keeps the subclients that have backup info for the application types a
 * derived class sets, and groups them by backup set. BrowseBackupStatus publishes its result and
 * error together as one tuple in browseBackup under lockBackupBrowse, so the readers in
 * BrowseBackedup and ProcessParallelBrowse must run after it. ProcessParallelBrowse runs it on a
 * thread beside BrowseLocalDetail and waits for both threads before reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Collections.Concurrent;
using System.ServiceModel.Channels;

using DM2WebLib;
using Utils = DM2WebLib.Utils;
using DM2WebLib.HttpService;
using DM2WebDB;
using DM2WebDB.sea;
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using CIDetail = DM2WebDB.dmArchGroup.CIDetail;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// browseReq and browseBackup are instance fields that each call overwrites, so concurrent
    /// calls on one instance would share them.
    /// </summary>
    internal abstract class EDiscoveryBaseBrowseService : IEDiscoveryBrowseService
    {
        #region Members & Properties
        /// <summary>
        /// Browse sets this before any dispatch, and every browse and hierarchy method reads
        /// browseItem from it, so those methods only work after Browse has assigned it.
        /// </summary>
        protected EDiscoveryBrowseReq browseReq;
        private EvDebugDM2Wrapper _logger;

        /// <summary>
        /// Guards browseBackup, which BrowseBackupStatus writes, possibly on a worker thread, and
        /// which BrowseBackedup and ProcessParallelBrowse read.
        /// </summary>
        protected readonly object lockBackupBrowse = new object();
        protected readonly object lockLocalBrowse = new object();
        /// <summary>
        /// Item1 holds the joined subclient rows, or null when nothing was found or the lookup
        /// failed. Item2 holds the error, with code 0 on success.
        /// </summary>
        protected Tuple<List<CIDetail>, Error> browseBackup;
        /// <summary>
        /// Derived constructors set this, and it is passed with the subclient ids to
        /// GetSubClientBackupInfo.
        /// </summary>
        protected List<int> applicationTypeIds;

        protected UserEntity CurrentLoggedInUser { get; private set; }
        protected int LocaleId { get; private set; }
        protected EvDebugDM2Wrapper logger
        {
            get
            {
                // Created on first use, so constructing the service does not touch logging.
                if (_logger == null)
                {
                    _logger = Utils.LogUtil.getLogger();
                }
                return _logger;
            }
        }
        #endregion

        public EDiscoveryBaseBrowseService(UserEntity currentLoggedInUser, int localeId)
        {
            // Because of the null-conditional, a null user and a userId of 0 or less both fail
            // this test. For example, userId 0 raises error 1006.
            if (!(currentLoggedInUser?.userId > 0))
                throw new EDiscoveryCreationException(1006, "Invalid user");

            this.CurrentLoggedInUser = currentLoggedInUser;
            LocaleId = localeId;
        }

        #region Abstract Methods
        protected abstract EDiscoveryBrowseResp BrowseLocal();

        protected abstract EDiscoveryBrowseResp BrowseUNC();

        protected abstract EDiscoveryBrowseResp BrowseALL();

        protected abstract void BrowseLocalDetail();
        #endregion

        #region Common Process for All Derived Classes
        public EDiscoveryBrowseResp Browse(EDiscoveryBrowseReq req)
        {
            string METHOD_NAME = "EDiscoveryBrowseService:Browse";
            // Starts with code 0. If a dispatched method throws, this initial object is the one
            // that receives the error fields.
            var resp = new EDiscoveryBrowseResp() { error = new Error() { errorCode = 0 } };
            try
            {
                // Must be stored before dispatch because the browse methods take their input from
                // this field, not from a parameter.
                browseReq = req;
                switch (req.browseType)
                {
                    case EDiscoveryBrowseType.ALL:
                        resp = BrowseALL();
                        break;
                    case EDiscoveryBrowseType.LOCAL:
                        resp = BrowseLocal();
                        break;
                    case EDiscoveryBrowseType.BACKUP:
                        resp = BrowseBackedup();
                        break;
                    case EDiscoveryBrowseType.UNC:
                        resp = BrowseUNC();
                        break;
                    default:
                        throw new EDiscoveryCreationException(1001,
                            string.Format("[{0} browse type is not supported]", req.browseType));
                }
            }
            catch (Exception ex)
            {
                logger.logException(METHOD_NAME, ex);
                // An EDiscoveryCreationException keeps its own code, such as 1001 for an
                // unsupported type. Any other exception, including one from a null request, maps
                // to 1003 with its message.
                resp.error.errorCode = ex is EDiscoveryCreationException ? (ex as EDiscoveryCreationException).errorCode : 1003;
                resp.error.errLogMessage = ex.Message;
            }
            return resp;
        }

        protected virtual EDiscoveryBrowseResp BrowseBackedup()
        {
            EDiscoveryBrowseResp resp = new EDiscoveryBrowseResp() { error = new Error() { errorCode = 0 } };
            
            //check and ensure that either a clientId or Client Group is passed
            if (browseReq.browseItem.clientID <= 0 && browseReq.browseItem.clientGroupId <= 0)
            {
                throw new EDiscoveryCreationException(1001,
                    string.Format("Invalid clientId : [{0}] and clientGroupId : [{1}]", browseReq.browseItem.clientID, browseReq.browseItem.clientGroupId));
            }

            // Runs synchronously here. It catches its own errors and records them in browseBackup,
            // so failures arrive as the tuple's error rather than as exceptions.
            BrowseBackupStatus();
            
            lock (lockBackupBrowse)
            {
                // A null tuple means no status was recorded at all. Error 1013 is raised, and
                // Browse turns it into the response error.
                if (browseBackup == null)
                {
                    throw new EDiscoveryCreationException(1013,
                        "Failed to browse backed up info");
                }

                // The response carries the error BrowseBackupStatus recorded, and a null Item1
                // leaves backupSets null. Rows are grouped by backup set name, and the id comes
                // from the first row of each group. For example, rows (A, 2, y), (A, 2, x), (B, 3,
                // z) give A[x, y] and B[z], with subclients sorted by name.
                resp = new EDiscoveryBrowseResp()
                {
                    error = browseBackup.Item2,
                    itemDetail = new EDiscoveryBrowseDetaiInfo()
                    {
                        fsBackup = new EDiscoveryBrowseFSClientDetail()
                        {
                            backupSets = browseBackup.Item1?.GroupBy(t => t.backupSetName)
                             .Select(g => new EDiscoveryBrowseBackupSetDetail
                             {
                                 backupsetName = g.Key,
                                 backupsetId = g.Select(t => t.backupSetId).First(),
                                 subClients = g.ToList().Select(c => new EDiscoveryBrowseSubClientDetail
                                 {
                                     subclientId = c.subclientId,
                                     subclientName = c.subclientName
                                 }).OrderBy(u => u.subclientName).ToList()
                             }).ToList()
                        }
                    }
                };
            }
            return resp;
        }

        protected virtual void BrowseBackupStatus()
        {
            string METHOD_NAME = "EDiscoveryFileSystemBrowseService:BrowseBackupStatus";
            Error error = new Error() { errorCode = 0 };
            List<CIDetail> result = null;
            try
            {
                logger.DebugLvl(METHOD_NAME, Utils.LogUtil.DM2LogLevel.DEBUG,
                    "Start processing accessing backed up info of this client: " + string.Format("[{0}]",browseReq.browseItem.clientID));

                GetEntityHierarchyResponse response = null;
                // A positive clientID takes precedence, and the client group is used only without
                // one. With neither, response and result both stay null.
                if (browseReq.browseItem.clientID > 0)
                {
                    // we already got all the sub clients under this client.
                    response = GetClientHierachy(true);
                }
                else if (browseReq.browseItem.clientGroupId > 0)
                {
                    //find all the clients under each client groups and then get their sub clients under them.
                    response = GetClientGroupHierachy(true);
                }

                if (response?.entity?.Count > 0)
                {
                    logger.DebugLvl(METHOD_NAME, Utils.LogUtil.DM2LogLevel.DEBUG,
                    "Number of backed up subclients of this client/client group: " + string.Format("[{0}]: [{1}] ", browseReq.browseItem.clientID, response.entity.Count));

                    // Only the subclient ids go to the backup lookup, together with
                    // applicationTypeIds.
                    var subClientBackupInfo = new dmArchGroup()
                      .GetSubClientBackupInfo(response.entity.Select(t => t.subclientId).ToList(), applicationTypeIds);

                    if (subClientBackupInfo?.Count > 0)
                    {
                        logger.DebugLvl(METHOD_NAME, Utils.LogUtil.DM2LogLevel.DEBUG,
                        "Number of valid subclients of this client: " + string.Format("[{0}]: [{1}] ", browseReq.browseItem.clientID, subClientBackupInfo.Count));

                        // Inner join on subclientId: the name and content-index time come from the
                        // backup info, and the instance and backup set come from the hierarchy.
                        // Subclients without backup info drop out. For example, hierarchy ids 5,
                        // 6, 7 with backup info for 5 and 7 yield two rows.
                        result = subClientBackupInfo.Join(response.entity, t => t.subclientId, e => e.subclientId, (t, e)
                            => new CIDetail
                            {
                                subclientId = t.subclientId,
                                subclientName = t.subclientName,
                                contentIndexTime = t.contentIndexTime,
                                instanceName = e.instanceName,
                                backupSetId = e.backupsetId,
                                backupSetName = e.backupsetName
                            }).ToList();
                    }
                    else
                    {
                        logger.DebugLvl(METHOD_NAME, Utils.LogUtil.DM2LogLevel.DEBUG,
                        "There is no backed up subclient found for this client: " + string.Format("[{0}]", browseReq.browseItem.clientID));
                    }
                }
            }
            catch (Exception ex)
            {

                logger.logException(METHOD_NAME, ex);
                // Errors are recorded, not rethrown, so result stays null when any step fails and
                // the tuple below is still written.
                error.errorCode = ex is EDiscoveryCreationException ? (ex as EDiscoveryCreationException).errorCode : 1003;
                error.errLogMessage = ex.Message;
            }

            // Result and error are published together in a single write under the lock, so a
            // reader never sees one without the other.
            lock (lockBackupBrowse)
            {
                browseBackup = new Tuple<List<CIDetail>, Error>(result, error);
            }
        }
        #endregion

        #region Commmon functions for APIs
        /// <summary>
        /// Expands a client group into its member clients and concatenates each client's subclient
        /// hierarchy. An empty group or a null response list gives an empty entity list rather than
        /// null.
        /// </summary>
        protected virtual GetEntityHierarchyResponse GetClientGroupHierachy(bool withBackup)
        {
            GetEntityHierarchyResponse getEntityHierarchyResponse = new GetEntityHierarchyResponse();
            getEntityHierarchyResponse.entity = new List<GenericEntity>();

            GetAssociatedEntities getAssociatedEntities = new GetAssociatedEntities
            {
                entity = new List<GenericEntity>() 
                { 
                    new GenericEntity()
                    {
                        clientGroupId= browseReq.browseItem.clientGroupId,
                        entityType = 28,
                        flags = new EntityFlags() 
                                { 
                                    deleted = false 
                                }
                    } 
                },
                processinginstructioninfo = new ProcessingInstructionInfo
                                            {
                                                user = CurrentLoggedInUser,
                                                locale = new LocaleEntity() { localeId = LocaleId }
                                            }
            };

            var inputXml = XMLHelper.encode(getAssociatedEntities);
            logger.DebugLvl("EDiscoveryFileSystemBrowseService:GetAssociatedEntities", Utils.LogUtil.DM2LogLevel.DEBUG,
                string.Format("Send request to get client group [{0}]'s local content: [{1}]", 
                browseReq.browseItem.clientGroupId, inputXml));

            var response = new dbEdiscovery().GetAssociatedEntities(inputXml);
            logger.DebugLvl("EDiscoveryFileSystemBrowseService:GetAssociatedEntities", Utils.LogUtil.DM2LogLevel.DEBUG, "Response [" + response + "]");

            var genericResp = new GenericResponse();
            // The reply XML is read into a fresh GenericResponse. Each entry carries one client,
            // whose id drives a separate hierarchy request.
            XMLHelper.ReadXml(response, genericResp);
            var clientInfos = genericResp?.response;
            if (clientInfos != null)
            {
                foreach (var client in clientInfos)
                {
                    // Makes one database round trip per client, in sequence, passing withBackup
                    // through.
                    var hierarchyResp = GetClientHierachy(withBackup, client.entity.clientId);
                    getEntityHierarchyResponse.entity.AddRange(hierarchyResp.entity.ToList());                 
                }
            }

            return getEntityHierarchyResponse;
        }

        /// <summary>
        /// A clientId of 0 is the default and means the request's own clientID;
        /// GetClientGroupHierachy passes explicit ids instead.
        /// </summary>
        protected virtual GetEntityHierarchyResponse GetClientHierachy(bool withBackup, int clientId = 0)
        {
            if (clientId == 0)
            {
                clientId = browseReq.browseItem.clientID;
            }

            // withBackup is sent as given; BrowseBackupStatus always asks with true.
            GetEntityHierarchyRequest getEntityHierarchyRequest = new GetEntityHierarchyRequest
            {
                association = new Associations
                {
                    entity = new List<GenericEntity>() {
                    new GenericEntity() {
                            clientId = clientId,
                            entityType = 3,
                            flags = new EntityFlags() { deleted = false }
                        }
                    }
                },
                withBackup = withBackup,
                processinginstructioninfo = new ProcessingInstructionInfo
                {
                    user = CurrentLoggedInUser,
                    locale = new LocaleEntity() { localeId = LocaleId }
                }
            };

            var inputXml = XMLHelper.encode(getEntityHierarchyRequest);
            logger.DebugLvl("EDiscoveryFileSystemBrowseService:GetClientHierachy", Utils.LogUtil.DM2LogLevel.DEBUG,
                string.Format("Send request to browse client [{0}]'s local content: [{1}]", clientId, inputXml));

            var response = new dbEdiscovery().GetClientHierarchy(inputXml);
            logger.DebugLvl("EDiscoveryFileSystemBrowseService:GetClientHierachy", Utils.LogUtil.DM2LogLevel.DEBUG, "Response [" + response + "]");

            GetEntityHierarchyResponse getEntityHierarchyResponse = new GetEntityHierarchyResponse();
            // The response object is filled in place from the reply XML and returned as is.
            XMLHelper.ReadXml(response, getEntityHierarchyResponse);

            return getEntityHierarchyResponse;
        }

        /// <summary>
        /// Fills resp with backup data while BrowseLocalDetail runs concurrently. resp.itemDetail
        /// must already exist, because only its fsBackup and fsContentIndex are assigned.
        /// </summary>
        protected virtual void ProcessParallelBrowse(EDiscoveryBrowseResp resp)
        {
            // BrowseLocalDetail and BrowseBackupStatus run on separate threads. Both are joined
            // before browseBackup is read, so the lock below only orders the worker's write
            // against this read.
            Thread backupThread = new Thread(new ThreadStart(BrowseLocalDetail));
            Thread localThread = new Thread(new ThreadStart(BrowseBackupStatus));

            backupThread.Start();
            localThread.Start();

            backupThread.Join();
            localThread.Join();

            //populate the backup info if it is there
            lock (lockBackupBrowse)
            {
                // This is null only if BrowseBackupStatus recorded nothing. A recorded failure has
                // a tuple with a null Item1 and goes to the else branch instead.
                if (browseBackup == null)
                {
                    throw new EDiscoveryCreationException(1013,
                        string.Format("Unable to browse backed up info of this client: [{0}]", this.browseReq.browseItem.clientID));
                }

                if (browseBackup.Item1?.Count > 0)
                {
                    // Backup sets are sorted by name here, while subclients keep the join order.
                    resp.itemDetail.fsBackup =  new EDiscoveryBrowseFSClientDetail()
                        {
                            backupSets = browseBackup.Item1.GroupBy(t => t.backupSetName)
                                 .Select(g => new EDiscoveryBrowseBackupSetDetail
                                 {
                                     backupsetName = g.Key,
                                     backupsetId = g.Select(t => t.backupSetId).First(),
                                     subClients = g.ToList().Select(c => new EDiscoveryBrowseSubClientDetail
                                     {
                                         subclientId = c.subclientId,
                                         subclientName = c.subclientName
                                     }).ToList()
                                 }).OrderBy(u=> u.backupsetName).ToList()
                        };
                    // Only subclients with a content index time above 0 are listed, with that time
                    // as referenceTime. For example, x (time 0) and y (time 120) in set A give
                    // fsBackup A[x, y] but fsContentIndex A[y]. A set whose subclients all have
                    // time 0 does not appear here.
                    resp.itemDetail.fsContentIndex = new EDiscoveryBrowseFSClientDetail()
                    {
                        backupSets = browseBackup.Item1.Where(k => k.contentIndexTime > 0)
                            .GroupBy(t => t.backupSetName)
                             .Select(g => new EDiscoveryBrowseBackupSetDetail
                             {
                                 backupsetName = g.Key,
                                 backupsetId = g.Select(t => t.backupSetId).First(),
                                 subClients = g.ToList().Select(c => new EDiscoveryBrowseSubClientDetail
                                 {
                                     subclientId = c.subclientId,
                                     subclientName = c.subclientName,
                                     referenceTime = c.contentIndexTime
                                 }).ToList()
                             }).OrderBy(u => u.backupsetName).ToList()
                    };
                }
                else
                {
                    logger.DebugLvl("EDiscoveryBrowseService:ProcessParallelBrowse", Utils.LogUtil.DM2LogLevel.DEBUG,
                        string.Format("There is no backed up data found for this client: [{0}]",
                        this.browseReq.browseItem.clientID));
                }
            }
        }
        #endregion
    }
}
