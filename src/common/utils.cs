/*
 * Shared static helpers for a content-indexing web layer. They wrap error codes into logged
 * response objects and fetch or create each user's default review and export sets through a
 * per-user cache and the container database. They also turn stored search-request XML into
 * bulk-query requests and run them, filter and page data tables, and handle SAML-driven user
 * creation and user-group membership by sending encoded XML requests to a service handler. Two
 * public static fields, fastServersDT and separator, are filled on first use and then reused for
 * the life of the process. Default-set lookups go to the cache first, then the container list,
 * then creation, and every search entry point runs CreateSearchWithQueryRequest before picking a
 * review-set or plain search implementation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using com.pelvevel.biz.search;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using com.pelvevel.biz.container;
using com.pelvevel.biz.container.factory;
using com.pelvevel.biz.legacy;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.DM2Audit;
using System.Threading;
using DM2WebDB.CommServ;
using XmlManagedMsg;
using Newtonsoft.Json;
using WebUtilities = pelvevel.utils.WebUtilities;
using Container = DM2ContentIndexingDataContract.Container;
using GetContainersReq = DM2ContentIndexingDataContract.GetContainersReq;
using GetContainersResp = DM2ContentIndexingDataContract.GetContainersResp;
using AttributeFlag = DM2ContentIndexingDataContract.AttributeFlag;
using DM2EntityType = DM2ContentIndexingDataContract.DM2EntityType;
using DM2GetEntityOptions = DM2ContentIndexingDataContract.DM2GetEntityOptions;
using ContainerOperationReq = DM2ContentIndexingDataContract.ContainerOperationReq;
using ContainerOperationResp = DM2ContentIndexingDataContract.ContainerOperationResp;
using DM2OwnerType = DM2ContentIndexingDataContract.DM2OwnerType;
using ZipMode = DM2ContentIndexingDataContract.ZipMode;
using SiteMode = DM2ContentIndexingDataContract.SiteMode;
using CVSearchResp = DM2ContentIndexingDataContract.CVSearchResp;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;
using EventOperation = DM2ContentIndexingDataContract.EventOperation;
using ContainerItemOpearationReq = DM2ContentIndexingDataContract.ContainerItemOpearationReq;
using ContainerItemOpType = DM2ContentIndexingDataContract.ContainerItemOpType;
using UserInfo = DM2ContentIndexingDataContract.UserInfo;
using ParamName = DM2ContentIndexingDataContract.ParamName;
using NameValueMap = DM2ContentIndexingDataContract.NameValueMap;
using CheckCredentialReq = DM2ContentIndexingDataContract.CheckCredentialReq;
using ApplicationDB = DM2ContentIndexingDataContract.ApplicationDB;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;
using SearchParameters = DM2ContentIndexingMsg.SearchParameters;
using SearchProcessingInfo = DM2ContentIndexingMsg.SearchProcessingInfo;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// Has only static members, so every caller shares fastServersDT and separator. Nothing in this
    /// class resets either one, so once they are filled, a running process does not pick up a
    /// changed fast-server table or bulk-insert delimiter setting.
    /// </summary>
    public class utils
    {
        /// <summary>
        /// Cached result of dmFastServer.instance().GetFastServers(). It is loaded by the first
        /// populateConfiguredCIServers call that finds it null and reused by every later call.
        /// </summary>
        public static DataTable fastServersDT = null;
        /// <summary>
        /// Bulk-insert delimiter returned by GetSeperator; null means it has not yet been read from
        /// the settings store.
        /// </summary>
        public static string separator = null;
        /// <summary>
        /// Attribute value CreateContainer stamps on a review set whose name equals the factory's
        /// default review-set name; every other container gets attribute 0.
        /// </summary>
        public static readonly int DISABLE_CONTENT_SEARCH = 1;
        public const int INFO = 1;
        public const int EVERBOSE = 10;
        /// <summary>
        /// Shape of the decrypted JSON read by ExtractUserNameFromEncryptedMessage. userName must
        /// be non-blank, and timeStamp is compared, in seconds since the Unix epoch, with the
        /// current UTC time.
        /// </summary>
        [DataContract]
        public class AutoLoginMessage
        {
            [DataMember] public string userName;
            [DataMember] public int timeStamp;
        }

        /// <summary>
        /// Builds an error without writing a log entry, unlike the AddError family below, which
        /// logs at level 1 under the caller's function name.
        /// </summary>
        public static DM2ContentIndexingDataContract.Error createErrorObj(int code, string message)
        {
            return new DM2ContentIndexingDataContract.Error()
            {
                errorCode = code,
                errLogMessage = message,
            };
        }


        /// <summary>
        /// Forwards with an empty argument array, so the logger receives no format arguments for
        /// errMessage.
        /// </summary>
        public static DM2ContentIndexingDataContract.Error AddError(int errCode, string errMessage, string functionName)
        {
            return AddError( errCode,  errMessage,  functionName, new object[] { });
        }
        /// <summary>
        /// The argList values go only to the logger; errLogMessage on the returned object keeps
        /// errMessage exactly as passed, with any placeholders left unformatted.
        /// </summary>
        public static DM2ContentIndexingDataContract.Error AddError(int errCode, string errMessage, string functionName, params object[] argList)
        {
            DM2ContentIndexingDataContract.Error temp = new DM2ContentIndexingDataContract.Error();
            temp.errorCode = errCode;
            temp.errLogMessage = errMessage;
            GlobalInitializer.getLogger().DebugLvl(functionName, 1, errMessage, argList);
            return temp;
        }

        /// <summary>
        /// Same pattern as AddError but for the message-layer Error type, which is a separate class
        /// from the data-contract one and so needs its own builder.
        /// </summary>
        public static DM2ContentIndexingMsg.Error AddMsgError(int errCode, string errMessage, string functionName)
        {
            return AddMsgError(errCode, errMessage, functionName, new object[] { });
        }

        public static DM2ContentIndexingMsg.Error AddMsgError(int errCode, string errMessage, string functionName, params object[] argList)
        {
            DM2ContentIndexingMsg.Error temp = new DM2ContentIndexingMsg.Error();
            temp.errorCode = errCode;
            temp.errLogMessage = errMessage;
            GlobalInitializer.getLogger().DebugLvl(functionName, 1, errMessage, argList);
            return temp;
        }

        /// <summary>
        /// Fills errorCode and errorMessage on an AppMsg.GenericResp and logs both in one
        /// pre-formatted line. The log line is written at level 1 even when errCode is zero.
        /// </summary>
        public static AppMsg.GenericResp AddMsgGenericResp(int errCode, string errMessage, string functionName)
        {
            AppMsg.GenericResp objGenericResp = new AppMsg.GenericResp();
            objGenericResp.errorCode = errCode;
            objGenericResp.errorMessage = errMessage;
            GlobalInitializer.getLogger().DebugLvl(functionName, 1, string.Format("ErrorCode : {0}, ErrorMsg : {1}", errCode, errMessage));
            return objGenericResp;
        }


        /// <summary>
        /// Identical to AddMsgGenericResp except for the response type, which comes from CVGuiMsg
        /// instead of AppMsg.
        /// </summary>
        public static CVGuiMsg.GenericResp AddCvGuiMsgGenericResp(int errCode, string errMessage, string functionName)
        {
            CVGuiMsg.GenericResp objGenericResp = new CVGuiMsg.GenericResp();
            objGenericResp.errorCode = errCode;
            objGenericResp.errorMessage = errMessage;
            GlobalInitializer.getLogger().DebugLvl(functionName, 1, string.Format("ErrorCode : {0}, ErrorMsg : {1}", errCode, errMessage));
            return objGenericResp;
        }


        /// <summary>
        /// Appends the new error to the caller's list. When the list is null no error object
        /// reaches the caller, and the only trace is a log entry under this method's own name
        /// rather than functionName.
        /// </summary>
        public static void AddMsgError(List<DM2ContentIndexingMsg.Error> errors, int code, string msg, string functionName, params object[] argList)
        {
            string strName = "utils::AddMsgError";

            if (errors != null)
            {
                errors.Add(AddMsgError(code, msg, functionName, argList));
            }
            else
                GlobalInitializer.getLogger().DebugLvl(strName, 1, "Errors object collection input is NULL.", argList);
        }



        /// <summary>
        /// Passing null to the params array hands the logger a null argument array, whereas the
        /// AddError overloads pass an empty one.
        /// </summary>
        public static CVGuiDataContract.ErrorInfo AddErrorInfo(uint errCode, string errMessage, string functionName)
        {
            return AddErrorInfo(errCode, errMessage, functionName, null);
        }

        /// <summary>
        /// Unlike the other builders, the code here is unsigned and the message is stored in
        /// errorString.
        /// </summary>
        public static CVGuiDataContract.ErrorInfo AddErrorInfo(uint errCode, string errMessage, string functionName, params object[] argList)
        {
            CVGuiDataContract.ErrorInfo temp = new CVGuiDataContract.ErrorInfo();
            temp.errorCode = errCode;
            temp.errorString = errMessage;
            GlobalInitializer.getLogger().DebugLvl(functionName, 1, errMessage, argList);
            return temp;

        }


        /// <summary>
        /// Returns a UserSession object in every case. When no row exists, or the query or a cast
        /// throws, the object keeps its default field values, so callers must inspect its fields
        /// rather than test for null. Only the first row is read when several sessions match the
        /// user GUID.
        /// </summary>
        public static global::com.pelvevel.biz.restore.UserSession GetUserSession(string userGuid)
        {
            dmUserSession us = new dmUserSession();
            global::com.pelvevel.biz.restore.UserSession session = new global::com.pelvevel.biz.restore.UserSession();
            string strFuncName = "GetUserSession";
            try
            {
                DataTable dt = us.SelectUserSessions(userGuid);//Selecting the information from User Session Table.



                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];

                    // The direct int cast throws if CommserveCode holds DBNull; because this is
                    // the first assignment, the catch below then returns a session with no fields
                    // set. The string columns use ToString, which turns DBNull into an empty
                    // string without throwing.
                    session.CommCellNo = (int)row[dmUserSession.Columns.CommserveCode.ToString()];
                    session.IPAddress = row[dmUserSession.Columns.IPAddress.ToString()].ToString();
                    session.SessionID = row[dmUserSession.Columns.SessionSignature.ToString()].ToString();
                    session.UserGuid = row[dmUserSession.Columns.UserGuid.ToString()].ToString();
                    session.UserName = row[dmUserSession.Columns.UserName.ToString()].ToString();

                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, @"ERROR=============No Session information found for the user guid {0}.", userGuid);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, @"ERROR=============while getting a user session. ");
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, ex.Message);
            }
            return session;
        }

        /// <summary>
        /// Looks up or creates the default review set without requiring a review-set indexing
        /// cloud.
        /// </summary>
        public static DM2ContentIndexingDataContract.Container GetDefaultReviewSet(string userGuid, int commcellNo)
        {
            return GetDefaultReviewSet(userGuid, commcellNo, false);
        }

        /// <summary>
        /// Lookup order is the per-user cache, then the container list filtered by the default
        /// attribute, then creation. A container found in the cache or the list sets
        /// containerExists. Only those containers get the cloud check in the finally block, and
        /// only when needRSolr is set, because a freshly created one received its cloudId during
        /// creation. Exceptions are logged, and whatever reviewSet holds at that point is returned,
        /// possibly null.
        /// </summary>
        public static DM2ContentIndexingDataContract.Container GetDefaultReviewSet(string userGuid, int commcellNo, bool needRSolr)
        {
            string strFuncName = "Common.Utils:GetDefaultReviewSetID";
            Container reviewSet = null;
            bool containerExists = false;
            try
            {
                // The key embeds the numeric REVIEW_SET value and the cache call is scoped by
                // userGuid. Each user therefore has one cached default review set, and the
                // export-set key built the same way never collides with it.
                String cacheKey = string.Format("DEFAULT_CONTAINER_{0}", (int)DM2EntityType.REVIEW_SET);
                object cacheValue = DM2Cache.CacheImpl.Get(cacheKey, userGuid);
                // Check in Cache
                if (cacheValue != null && cacheValue is Container)
                {
                    containerExists = true;
                    reviewSet = cacheValue as Container;
                }
                else
                {
                    GetContainersReq req = new GetContainersReq();
                    req.userGuid = userGuid;

                    AttributeFlag flag = new AttributeFlag();
                    flag.defaultAttr = true;
                    req.attribute = flag;

                    req.containers = null;
                    req.entityType = DM2EntityType.REVIEW_SET;
                    req.getContainerOptions = DM2GetEntityOptions.GET_ALL_ENTITIES;
                    req.isTableOutput = false;
                    // Callers such as AddGResultInDefaultReviewSet pass -1 as commcellNo, which
                    // goes straight into the ClientCapId parameter in GetDMContainer.
                    GetContainersResp resp = (GetContainersResp)GetDMContainer(commcellNo).GetContainerList(req);
                    if (resp != null && resp.containers != null)
                    {
                        foreach (Container cont in resp.containers)
                        {
                            // The match is exact and case-sensitive; a container with the same
                            // name in different case is not picked up here.
                            if (cont.containerName == "My ReviewSet")
                            {
                                containerExists = true;
                                reviewSet = cont;
                                break;
                            }
                        }
                    }

                    // With needRSolr true and no cloud available, creation returns null. The
                    // method then returns null and caches nothing, so the next call repeats the
                    // whole lookup.
                    if (reviewSet == null)
                    {
                        //Create the default review set
                        reviewSet = CreateReviewSet("My ReviewSet", "Default Review Set", commcellNo, userGuid, needRSolr);

                    }

                    // Anything non-null is cached, including the GUID-only container
                    // CreateContainer returns for error code 4508. Later calls get that partial
                    // object from the cache for as long as the cache keeps it.
                    if (reviewSet != null)
                    {
                        // cache it
                        DM2Cache.CacheImpl.AddToCustomEntity(cacheKey, reviewSet, userGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            finally
            {
                // Runs even when the try block threw. With a null reviewSet the check does nothing
                // and returns false, and its result is not used here.
                if (containerExists && needRSolr) { checkAndEnsureCloudForReviewSet(reviewSet); }
            }

            return reviewSet;

        }

        /// <summary>
        /// Checks if RSolr exists for Reviewset.
        /// If it does i.e. container.cloudId >=0 returns true.
        /// If it does not exist attempts to create one.
        /// If that fails then returns false.
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public static bool checkAndEnsureCloudForReviewSet(Container container)
        {
            // Acts only when the container is non-null and its cloudId is zero or negative. If the
            // process-wide ReviewSetIndexStore has no cloud, it tries to enable one under the
            // admin user id; if the store already has one, that cloud is reused. The result is
            // true only when the container ends with cloudId above zero. For example, cloudId 0
            // with store CloudId 7 leads to SetCloudId(guid, 7), and to true if that database call
            // returns a positive id.
            string strFuncName = "Common.Utils:checkAndEnsureCloudForReviewSet";
            bool boolRSolrAvailable = false;

            if (container != null && container.cloudId <= 0)
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Found review set [{0}] with out reviewset indexing engine assigned. Will attempt updating it.", container.containerGuid);
                if (ReviewSetIndexStore.CloudId == 0)
                {
                    int adminUserId = 0;
                    // A failed lookup and a lookup that yields id 0 are both treated as failure,
                    // and no enable attempt is made.
                    if (!dmSecurity.getAdminUserId(ref adminUserId) || adminUserId == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Failed to get admin user Id [{0}]", adminUserId);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 4, "Using admin user Id [{0}]", adminUserId);
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 4, "Review set indexing engine found not enabled on this Web server. Attempting to enable..");
                        // The empty string is passed where CreateContainer passes the user GUID,
                        // and the admin user id is supplied where CreateContainer passes 0.
                        boolRSolrAvailable = ReviewSetIndexStore.EnableCore(adminUserId, "");
                    }
                }
                else
                {
                    // A cloud the store already holds is taken as available without any further
                    // check.
                    boolRSolrAvailable = true;
                }

                if (boolRSolrAvailable)
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 2, "Updating cloudId for review set with containerGuid: [{0}]", container.containerGuid);
                    // The database call's return value, not the store's CloudId, becomes the
                    // container's cloudId, so the in-memory object mirrors what was saved.
                    container.cloudId = new dmContainer().SetCloudId(container.containerGuid, ReviewSetIndexStore.CloudId);
                }
                else
                {
                    // Reached only when the store had no cloud and enabling failed. The container
                    // gets whatever CloudId the store holds after the failed attempt, and the
                    // final check decides the result.
                    container.cloudId = ReviewSetIndexStore.CloudId;
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Unable to enable analytics engine with review set role.");
                }
            }
           
            return container != null && container.cloudId > 0;
        }

        /// <summary>
        /// Returns the deafult exportSet for an input user. 
        /// If it doesnt exist, an exportset with default information is created.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public static DM2ContentIndexingDataContract.Container GetDefaultExportSet(string userGuid, int commcellNo)
        {
            // Mirrors GetDefaultReviewSet for export sets: a cache key built from EXPORT_SET, a
            // list lookup for the name "My ExportSet", creation when it is missing, and caching of
            // any non-null result. No indexing cloud is involved and there is no finally step. On
            // an exception the method logs it and returns whatever exportSet held, possibly null.
            string strFuncName = "Common.Utils:GetDefaultExportSet";
            Container exportSet = null;
            try
            {
                String cacheKey = string.Format("DEFAULT_CONTAINER_{0}", (int)DM2EntityType.EXPORT_SET);
                object cacheValue = DM2Cache.CacheImpl.Get(cacheKey, userGuid);
                // Check in Cache
                if (cacheValue != null && cacheValue is Container)
                {
                    exportSet = cacheValue as Container;
                }
                else
                {
                    GetContainersReq req = new GetContainersReq();
                    req.userGuid = userGuid;

                    AttributeFlag flag = new AttributeFlag();
                    flag.defaultAttr = true;
                    req.attribute = flag;

                    req.containers = null;
                    req.entityType = DM2EntityType.EXPORT_SET;
                    req.getContainerOptions = DM2GetEntityOptions.GET_ALL_ENTITIES;
                    req.isTableOutput = false;
                    GetContainersResp resp = (GetContainersResp)GetDMContainer(commcellNo).GetContainerList(req);
                    if (resp != null && resp.containers != null)
                    {
                        foreach (Container cont in resp.containers)
                        {
                            if (cont.containerName == "My ExportSet")
                            {
                                exportSet = cont;
                                break;
                            }
                        }
                    }

                    if (exportSet == null)
                    {
                        //Create the default export set
                        exportSet = CreateContainer("My ExportSet", "Default Export Set.", -1, userGuid, DM2EntityType.EXPORT_SET);
                    }

                    if (exportSet != null)
                    {
                        // cache it
                        DM2Cache.CacheImpl.AddToCustomEntity(cacheKey, exportSet, userGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            return exportSet;
        }

        /// <summary>
        /// Uses -1 as the commcell number, the same value GetDefaultExportSet passes to
        /// CreateContainer.
        /// </summary>
        public static DM2ContentIndexingDataContract.Container GetDefaultExportSet(string userGuid) => GetDefaultExportSet(userGuid, -1);

        // Method to create an Review set, relevant fields are to be entered for each container type
        public static Container CreateReviewSet(string containerName, string comment, int commcellNo, string userGuid)
        {
            // Creates a review set without requiring an indexing cloud; see the five-argument
            // overload.
            return CreateReviewSet(containerName, comment, commcellNo, userGuid, false);
        }

        public static Container CreateReviewSet(string containerName, string comment, int commcellNo, string userGuid, bool needRSolr)
        {
            // All review-set creation goes to CreateContainer with the REVIEW_SET type, leaving
            // considerRSolrFailureSoft at false, so a missing cloud stops creation when needRSolr
            // is set.
            return CreateContainer(containerName, comment, commcellNo, userGuid, DM2EntityType.REVIEW_SET, needRSolr);
        }
        
        // Method to create an Container, relevant fields are to be entered for each container type
        public static Container CreateContainer(string containerName, string comment, int commcellNo, string userGuid, DM2EntityType entityType)
        {
            // Defaults needRSolr to false; the chain ends in the seven-argument overload.
            return CreateContainer(containerName, comment, commcellNo, userGuid, entityType, false);
        }

        public static Container CreateContainer(string containerName, string comment, int commcellNo, string userGuid, DM2EntityType entityType, bool needRSolr)
        {
            // Defaults considerRSolrFailureSoft to false, so a review set that needs RSolr and
            // cannot get a cloud is not created.
            return CreateContainer(containerName, comment, commcellNo, userGuid, entityType, needRSolr, false);
        }

        public static Container CreateContainer(string containerName, string comment, int commcellNo, string userGuid, DM2EntityType entityType, bool needRSolr, bool considerRSolrFailureSoft)
        {
            // Builds a CREATE request and sends it through the container database object for
            // commcellNo. For review sets that need RSolr, it first makes sure ReviewSetIndexStore
            // has a cloud. If none can be had, it returns null unless considerRSolrFailureSoft is
            // set, in which case the set is created with cloudId 0. A ContainerOperationResp reply
            // yields its container, and a generic reply yields a result only for error code 4508.
            // All other outcomes, including exceptions, return null.
            string strFuncName = "Common.Utils:CreateContainer";
            try
            {
                ContainerOperationReq contReqReview = new ContainerOperationReq();
                ContainerOperationResp contResp = new ContainerOperationResp();

                String defaultContainerName, containerDesc;
                // The default name is fetched for REVIEW_SET whatever entityType is. It only
                // matters below, when entityType is REVIEW_SET and containerName equals it; then
                // the new set gets DISABLE_CONTENT_SEARCH as its attribute.
                ContainerFactory.GetDefaultContainerNameDesc(DM2EntityType.REVIEW_SET, out defaultContainerName, out containerDesc);
                contReqReview.userGuid = userGuid;
                contReqReview.operationType = CommonDataContract.OperationType.CREATE;
                contReqReview.entityType = entityType;
                Container container = new Container
                {
                    containerName = containerName,
                    attribute = ((string.Equals(defaultContainerName, containerName)) && ((int)entityType == (int)(DM2EntityType.REVIEW_SET))) ? DISABLE_CONTENT_SEARCH : 0,
                    comment = comment,
                    containerGuid = new Guid().ToString(),
                    containerOwnerType = DM2OwnerType.USER_CONTAINER,
                    containerType = entityType,
                };

                if (needRSolr && ((int)entityType == (int)DM2EntityType.REVIEW_SET))
                {
                    if (ReviewSetIndexStore.CloudId == 0)
                    {
                        // EnableCore is called with user id 0 and the caller's user GUID. The
                        // second CloudId check below decides the outcome, not this return value.
                        if (!ReviewSetIndexStore.EnableCore(0, userGuid)) 
                        {
                            GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Failed to configure & start RSolr");
                        }
                    }
                    if (ReviewSetIndexStore.CloudId == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "No valid RSolr cloud present. Cannot create reviewset.");
                        //If called for review set and RSolr failure is soft, the reviewset is created without RSolr.
                        if (!considerRSolrFailureSoft)
                        {
                            // Returning null here makes GetDefaultReviewSet skip caching, so a
                            // later call tries again once a cloud is present.
                            return null;
                        }
                    }
                }
                // Review sets carry the store's CloudId, which is 0 after a soft RSolr failure;
                // every other container type gets 0.
                container.cloudId = (int)entityType == (int)DM2EntityType.REVIEW_SET ? ReviewSetIndexStore.CloudId : 0;
                contReqReview.container = container;

                object objContResp = GetDMContainer(commcellNo).CreateContainerReq(contReqReview);
                // The create call returns object, so the result is type-tested: a
                // ContainerOperationResp carries the new container, while a
                // CVGuiDataContract.GenericResp carries an error code and message.
                if (objContResp is ContainerOperationResp)
                {
                    contResp = objContResp as ContainerOperationResp;
                    if (contResp != null)
                    {
                        return contResp.container;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, @"ERROR=============while creating a container:[{0}] for userGUID:[{1}]", containerName, userGuid);
                    }
                }
                else if (objContResp is CVGuiDataContract.GenericResp)
                {
                    CVGuiDataContract.GenericResp resp = objContResp as CVGuiDataContract.GenericResp;
                    if (resp != null)
                    {
                        // Error code 4508 is the one generic-response code that still produces a
                        // container. Its log goes at level 5 instead of 2 when the name is one of
                        // the three default names in IsDefaultContainer.
                        bool defaultContainerCreated = resp.errorCode == 4508;
                        int logLevel = (IsDefaultContainer(containerName) && defaultContainerCreated) ? 5 : 2;
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, logLevel, "Message: [{0}], container [{1}], userguid [{2}]", resp.errorMessage, containerName, userGuid);

                        if (defaultContainerCreated)
                        {
                            Container cont = new Container();
                            // Only containerGuid is filled, looked up by name, numeric type and
                            // user GUID. Name, type and cloudId keep default values, so callers
                            // that read other fields see empty ones.
                            cont.containerGuid = new dmContainer().getContainerGuid(containerName, (int)entityType, userGuid);
                            return cont;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, @"ERROR=============while creating a container:[{0}] for userGUID:[{1}]", containerName, userGuid);
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match against the three default container names; null, empty or
        /// whitespace names give false.
        /// </summary>
        public static bool IsDefaultContainer(string containerName)
        {
            List<string> defaultContainers = new List<string> { "My ExportSet", "My ReviewSet", "My QuerySet" };
            return (!string.IsNullOrWhiteSpace(containerName)) && (defaultContainers.Contains(containerName));
        }

        /// <summary>
        /// User-owned containers pass without a database check. Because of short-circuit
        /// evaluation, the restore-bin access query runs only for other owner types.
        /// </summary>
        public static bool CheckForContainerAccess(string userGuid, int containerId, int entityType, dmContainer.Container_Access accessType, DM2OwnerType ownerType)
        {
            return (ownerType == DM2OwnerType.USER_CONTAINER || (dmRestoreBin.instance().checkContainerAcces(userGuid, containerId, entityType, accessType)));
        }


        /// <summary>
        /// Creates a new container database object on each call, keyed by the commcell number under
        /// the ClientCapId parameter name.
        /// </summary>
        public static dmContainer GetDMContainer(int commCellNo)
        {
            dbParam webParam = new dbParam();
            webParam[ApplicationDB.ClientCapId.ToString()] = commCellNo;
            return (dmContainer)dmWebDBFactory.createDBClassInstance(webParam, dmWebDBFactory.dmClassName.CONTAINER_DB);
        }

        /// <summary>
        /// The factory is called with the commcell parameter, but the method returns the dmSchedule
        /// singleton rather than the factory's result.
        /// </summary>
        public static DM2WebDB.dmInterface.IdmSchedule GetDMSchedule(int commCellNo)
        {
            dbParam webParam = new dbParam();
            webParam[ApplicationDB.ClientCapId.ToString()] = commCellNo;
            dmWebDBFactory.createDBClassInstance(webParam, dmWebDBFactory.dmClassName.SCHEDULE_DB);
            return dmSchedule.instance();
        }

        /// <summary>
        /// Reads DMBulkInsert_Delim once and keeps it in the static field; when the setting is
        /// absent the literal fallback is used instead. On that first call the setting is read
        /// twice, once for the null test and once for the value.
        /// </summary>
        public static string GetSeperator()
        {
            if (separator == null)
            {
                DM2WebDB.dmInterface.IdmSetting settings = dmSetting.instance();
                separator = settings.GetSetting("DMBulkInsert_Delim") == null ? "CV0X12" : settings.GetSetting("DMBulkInsert_Delim").ToString();
            }

            return separator;
        }

        /// <summary>
        /// Returns the FAST_SERVER_CLIENT_ID app setting as the cloud id when it parses as an int.
        /// A missing key or non-numeric value makes int.Parse throw, which falls back to the
        /// CloudID of the first configured CI server, or to 0 when none is configured.
        /// </summary>
        public static int getCurrentFastServerCloudID()
        {
            string strFuncName = "Utilities:getCurrentFastServerClientID";
            int serverCloudID = 0;
            CIServerConfig CIserver = new CIServerConfig();
            try
            {
                serverCloudID = int.Parse(System.Configuration.ConfigurationManager.AppSettings["FAST_SERVER_CLIENT_ID"]);
            }
            catch
            {
                // Any exception from reading or parsing the configured value lands here, so a
                // malformed setting switches the source to the database list.
                ArrayList ciConfigObj = populateConfiguredCIServers();
                if (ciConfigObj != null && ciConfigObj.Count > 0)
                {
                    CIserver = ciConfigObj[0] as CIServerConfig;
                    serverCloudID = CIserver.CloudID;
                }
            }

            // When the app setting was used, CIserver is still the freshly constructed default
            // object, so the logged client name is whatever CIServerConfig's constructor leaves.
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, @"FAST SERVER CLIENT NAME: [{0}] FAST SERVER CLIENT ID: [{1}]", CIserver.ClientName, serverCloudID);
            return serverCloudID;
        }
        /// <summary>
        /// Builds a new ArrayList of CIServerConfig objects on every call, in table row order, from
        /// the table cached in fastServersDT. getCurrentFastServerCloudID relies on that order by
        /// taking the first entry. The int casts on ClientID and CloudID throw if either column
        /// holds DBNull.
        /// </summary>
        public static ArrayList populateConfiguredCIServers()
        {
            ArrayList retValue = new ArrayList();

            if (fastServersDT == null)
            {
                fastServersDT = dmFastServer.instance().GetFastServers();
            }

            foreach (DataRow row in fastServersDT.Rows)
            {
                CIServerConfig CIserver = new CIServerConfig();
                CIserver.CIServerURL = row[dmFastServer.Columns_GetFastServers.CIServerURL.ToString()].ToString();
                CIserver.ClientID = (int)row[dmFastServer.Columns_GetFastServers.ClientID.ToString()];
                CIserver.ClientName = row[dmFastServer.Columns_GetFastServers.ClientName.ToString()].ToString();
                CIserver.CloudID = (int)row[dmFastServer.Columns_GetFastServers.CloudID.ToString()];

                retValue.Add(CIserver);
            }
            return retValue;
        }

        /// <summary>
        /// Starts Dm2ZipFiles.exe from the Base folder under the home directory, with arguments
        /// chosen by site mode and zip mode. It returns false before starting anything when the
        /// CommClientName setting is missing or empty. eDiscovery site mode always uses the
        /// download-id form with -compliance, whatever zipMode is. Otherwise ZipRestore uses the
        /// download id and restore path, AppendZip the text and cab files, and ZipTxt the text file
        /// alone. Any other zipMode leaves the argument string empty.
        /// </summary>
        public static bool StartRestoreToZIP(ZipMode zipMode, string downloadID, SiteMode siteMode, string txtFileLocation, string cabFileLocation)
        {
            string strFuncName = "Utils:StartRestoreToZIP";
            string netPath = @"Dm2ZipFiles.exe";
            string joversRestorePath = dmConf.getRestoreFolderPath();
            string clientName = string.Empty;
            dmSetting dmSetting = new dmSetting();
            object objClientHost = dmSetting.GetSetting("CommClientName");
            string clientHost = objClientHost != null ? objClientHost.ToString() : null;
            if (clientHost != null && clientHost != string.Empty)
            {
                clientName = dmConf.getWebServerHostName(clientHost);
            }
            else
            {
                return false;
            }
            string vmFocus = dmConf.getFocus();
            string strArgs = string.Empty;
            if (siteMode == SiteMode.EDISCOVERY)
            {
                // Example: download id D, restore path R, client C and focus F give "D" "R"
                // -webJob -compliance -cn C -vm F. Quotes are stripped from D first so it stays
                // inside its own pair of quotes.
                strArgs = "\"" + SanitizeProcessArgument(downloadID) + "\" \"" + joversRestorePath + "\" -webJob " + "-compliance " + "-cn " + clientName + " -vm " + vmFocus;
            }
            else
            {
                if (zipMode == ZipMode.ZipRestore)
                {
                    strArgs = "\"" + SanitizeProcessArgument(downloadID) + "\" \"" + joversRestorePath + "\" -webJob " + "-cn " + clientName + " -vm " + vmFocus;
                }
                else if (zipMode == ZipMode.AppendZip)
                {
                    strArgs = "-appendEdrm \"" + SanitizeProcessArgument(txtFileLocation) + "\" \"" + SanitizeProcessArgument(cabFileLocation) + "\" " + "-cn " + clientName + " -vm " + vmFocus;
                }
                else if (zipMode == ZipMode.ZipTxt)
                {
                    strArgs = "-ZipEDRM \"" + SanitizeProcessArgument(txtFileLocation) + "\" " + "-cn " + clientName + " -vm " + vmFocus;
                }
            }
            ProcessStartInfo ps = new ProcessStartInfo();
            ps.Arguments = strArgs;
            ps.CreateNoWindow = false;
            ps.FileName = dmConf.getGalaxyHomeDir() + "\\Base\\" + netPath;
            // Shell execution is off, so the process is started directly from FileName with
            // WorkingDirectory as its current folder, and exceptions from Process.Start reach the
            // caller because this method has no catch.
            ps.UseShellExecute = false;
            ps.WorkingDirectory = dmConf.getGalaxyHomeDir() + "\\Base";
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, string.Format("====ProcessStartInfo====\n \tArgument : [{0}]\n\tFileName : [{1}]\n\tWorking directory : [{2}]",
                ps.Arguments, ps.FileName, ps.WorkingDirectory));
            Process p = Process.Start(ps);
            if (p.Id > 0)
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Started Zip Process successfully....with pid :[{0}]", p.Id.ToString());
                // ZipRestore returns as soon as the process starts; AppendZip and ZipTxt block the
                // calling thread until the zip tool exits, with no timeout.
                if (zipMode != ZipMode.ZipRestore)
                {
                    p.WaitForExit();
                }
                return true;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Unable to start ZIP process from web....");
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "ProcessStartInfo Arguments [{0}]", ps.Arguments);
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "FileName [{0}]", ps.FileName);
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Working Directory [{0}]", ps.WorkingDirectory);
            }
            return false;
        }

        // Removes double quotes so that a value cannot break out of its quoted process argument
        private static string SanitizeProcessArgument(string value)
        {
            // Null stays null, which the callers' string concatenation treats as empty; for
            // example, the value a"b becomes ab.
            return value == null ? null : value.Replace("\"", string.Empty);
        }


        /// <summary>
        /// Loads the saved query object for the user and query id and runs its first row's
        /// QueryObject through the string overload, passing queryID on so it is stamped into the
        /// request. Returns null when no saved query row exists, whereas the string overload always
        /// returns a response object.
        /// </summary>
        public static DM2ContentIndexingDataContract.CVSearchResp DoSearchWithQuery(string userGuid, string queryID, uint limit, ulong offSet, bool useQueryID)
        {
            CVSearchResp searchResp = null;

            DataTable dt = dmQuery.instance().Select(userGuid, null, queryID, dmQuery.DMQueryAttributes.QueryObject);
            if (dt.Rows.Count > 0)
            {
                searchResp = utils.DoSearchWithQuery(dt.Rows[0][dmQuery.Columns.QueryObject.ToString()].ToString(), limit, offSet, queryID);
            }
            return searchResp;
        }

        /// <summary>
        /// ReadXml gets no target object and its result is cast. The cast throws
        /// InvalidCastException when the decoded object is not a CVSearchReq and passes null
        /// through unchanged.
        /// </summary>
        public static CVSearchReq deserializeSearchRequest(string searchRequest)
        {
            return (CVSearchReq)XMLDecoder.ReadXml(searchRequest, null);
        }
        //Add the facet information
        public static void SetFacetInfo(databrowseMsg.FacetRequests input, int limit, int offset, string facetField)
        {
            // Updates the first facet entry whose name equals facetField exactly, or appends a new
            // one, creating the list if needed; later entries with the same name are left
            // untouched. Example: an existing entry with count 5 and offset 0, called with limit
            // 20 and offset 40, ends with count 20 and offset 40. A null input does nothing.
            if (input == null)
                return;

            databrowseMsg.FacetInfo info = input.facetRequest != null ? input.facetRequest.FirstOrDefault(item => string.Equals(item.name, facetField)) : null;
            bool bAdd = false;
            if (info == null)
            {
                info = new databrowseMsg.FacetInfo();
                bAdd = true;
            }
            info.count = limit;
            info.offset = offset;
            info.name = facetField;
            if (bAdd)
            {
                if (input.facetRequest == null)
                    input.facetRequest = new List<databrowseMsg.FacetInfo>();
                input.facetRequest.Add(info);

            }

        }

        /// <summary>
        /// Builds the bulk-query request, then runs the chosen search implementation only to get
        /// the constructed query string back through the ref argument. searchReq is assigned before
        /// the search, so a caller still gets the built request when the search itself throws. The
        /// return value is null on any exception, and log entries use the DoSearchWithQuery
        /// function name.
        /// </summary>
        public static string GetSearchQuery(string searchRequest, uint limit, ulong offSet, string queryId, ref CVSearchReq searchReq)
        {
            
            string constructedSearchString = null;
            try
            {
                searchReq = CreateSearchWithQueryRequest(searchRequest, limit, offSet, queryId);
                // A positive review-set id in the request selects ReviewSetSearchImpl; otherwise
                // the plain SearchImpl runs.
                SearchImpl srchImplementation = ReviewSetSearchImpl.GetReviewsetId(searchReq) > 0 ? new ReviewSetSearchImpl() : new SearchImpl();
                DM2ContentIndexingMsg.CVSearchResp searchResp = null;
                srchImplementation.Search(searchReq, true, false, ref constructedSearchString, ref searchResp, false, "");
                GlobalInitializer.getLogger().DebugLvl("Utils:DoSearchWithQuery", 1, "Query constructed: [{0}]", constructedSearchString);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("Utils:DoSearchWithQuery", 1, "Error while parsing a input string to searchRequest XML");
                GlobalInitializer.getLogger().logException("Utils:DoSearchWithQuery", ex);
                constructedSearchString = null;

            }

            return constructedSearchString;
        }

        // The same, with the built request as an out argument.
        public static string GetSearchQuery<T>(T searchRequest, uint limit, ulong offSet, string queryId, out CVSearchReq searchReq)
        {
            // searchReq must be definitely assigned before it is passed by ref, hence the null
            // assignment. A T that is not a string reaches the other overload as a null request
            // string.
            searchReq = null;
            return GetSearchQuery(searchRequest as string, limit, offSet, queryId, ref searchReq);
        }



        /// <summary>
        /// Returns a CVSearchResp in every case. On success the message-layer response is converted
        /// into the data-contract type. On failure errList holds a single error: 9212 when
        /// conversion fails or yields another type, and 1003 with the exception message when
        /// anything throws.
        /// </summary>
        public static DM2ContentIndexingDataContract.CVSearchResp DoSearchWithQuery(string searchRequest, uint limit, ulong offSet, string queryId)
        {

            string strFuncName = "Utils:DoSearchWithQuery";
            CVSearchResp searchResp = new CVSearchResp();
            try
            {
                CVSearchReq csr = CreateSearchWithQueryRequest(searchRequest, limit, offSet, queryId);
                SearchImpl srchImplementation = ReviewSetSearchImpl.GetReviewsetId(csr) > 0 ? new ReviewSetSearchImpl() : new SearchImpl();
                DM2ContentIndexingMsg.CVSearchResp resp = srchImplementation.Search(csr);
                // The global::-qualified name reaches the GenericConverter class, because inside
                // this class the bare name would resolve to the utils.GenericConverter method. A
                // null search response skips conversion and falls into the 9212 branch.
                object objResp = resp != null ? global::com.pelvevel.biz.common.GenericConverter.Convert(resp, typeof(DM2ContentIndexingMsg.CVSearchResp), typeof(CVSearchResp)) : null;
                if (objResp != null && objResp is CVSearchResp)
                {
                    searchResp = objResp as CVSearchResp;
                }
                else
                {
                    searchResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                    searchResp.errList.Add(AddError(9212, "Error while convert the Response object to dataContract object", strFuncName));
                }
            }
            catch (Exception ex)
            {
                searchResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                searchResp.errList.Add(AddError(1003, ex.Message, strFuncName));
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Error while parsing a input string to searchRequest XML");
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }

            return searchResp;
        }




        /// <summary>
        /// Default sorting is needed unless the request already has sort params, or its first CI
        /// server has a non-zero cloud id that is not an index server. Null parts of the request
        /// make the lifted comparisons false, so a null request or one without servers yields true.
        /// Example: no sort params and first-server cloudID 0 gives true; cloudID 12 on a non-index
        /// server gives false.
        /// </summary>
        private static bool IsDefaultSortParamRequired(DM2ContentIndexingMsg.CVSearchReq msgCVsearchReq)
        {
            bool isRequired = true;

            if (msgCVsearchReq?.searchProcessingInfo?.sortParams?.Count > 0
                || (msgCVsearchReq?.listOfCIServer?.Count > 0 && 0 != msgCVsearchReq.listOfCIServer[0].cloudID && !IndexServerImpl.IsIndexServer(msgCVsearchReq.listOfCIServer[0].cloudID)))
            {
                GlobalInitializer.getLogger().DebugLvl("utils:IsDefaultSortParamRequired", 5,
                    "Either explicit sort params is specified in searchRequest or selected cloud is NOT an index server. So we are NOT going to add any default sort param for bulk query");
                isRequired = false;
            }

            return isRequired;
        }

        /// <summary>
        /// Takes a Searc request (in a string format) and converts it to the search request object;
        /// Applies the paging, the query id and the default query parameters for a bulk query.
        /// </summary>
        /// <param name="searchRequest"></param>
        /// <returns></returns>
        private static CVSearchReq CreateSearchWithQueryRequest(string searchRequest, uint limit, ulong offSet, string queryId)
        {
            string strFunc = "utils:CreateSearchWithQueryRequest";
            // The deserialized request must have searchProcessingInfo set, because it is
            // dereferenced for paging before any null-coalescing further down.
            CVSearchReq srchRequest = deserializeSearchRequest(searchRequest);
            // Based on the offset and limit convert it to offsets and limits
            srchRequest.searchProcessingInfo.pageSize = limit;
            // limit and offSet overwrite whatever paging the stored request carried.
            srchRequest.searchProcessingInfo.resultOffset = (long)offSet;

            // Now see if you need to append the QUERY_ID to the request
            if (!string.IsNullOrEmpty(queryId))
            {
                srchRequest.queryId = queryId;
            }
            // The caller's params are set aside and the list is rebuilt. Fixed bulk-query params
            // go first, then the optional sort and unique-results params, then the caller's params
            // whose names are not already taken. The hashtable keys are lowercased names, so a
            // caller's ENABLE_HIGHLIGHTING=on is dropped in favour of off, while an unrelated
            // caller param is kept and appended after the fixed ones.
            List<SearchParameters> oldQueryParams = srchRequest.searchProcessingInfo.queryParams;
            Hashtable hashTable = new Hashtable();
            srchRequest.searchProcessingInfo.queryParams = new List<DM2ContentIndexingMsg.SearchParameters>();
            SearchParameters testParam;

            {
                // Each braced block scopes one fixed param, which is added to the new list and
                // recorded in the hashtable so a same-named caller param cannot override it.
                testParam = new SearchParameters();
                testParam.param = "ENABLE_HIGHLIGHTING";
                testParam.value = "off";
                srchRequest.searchProcessingInfo.queryParams.Add(testParam);
                hashTable[testParam.param.ToLower()] = testParam;
            }

            {
                testParam = new SearchParameters();
                testParam.param = "ENABLE_SPELLCHECKING";
                testParam.value = "off";
                srchRequest.searchProcessingInfo.queryParams.Add(testParam);
                hashTable[testParam.param.ToLower()] = testParam;
            }

            {
                testParam = new SearchParameters();
                testParam.param = "DISABLE_SORT";
                testParam.value = "true";
                srchRequest.searchProcessingInfo.queryParams.Add(testParam);
                hashTable[testParam.param.ToLower()] = testParam;
            }

            {
                testParam = new SearchParameters();
                testParam.param = "ENABLE_NAVIGATION";
                testParam.value = "off";
                srchRequest.searchProcessingInfo.queryParams.Add(testParam);
                hashTable[testParam.param.ToLower()] = testParam;
            }

            // When needed, sorting is forced to MODIFIEDTIME descending and score sorting is
            // turned off; explicit sort params from the caller are left as they are.
            if (IsDefaultSortParamRequired(srchRequest))
            {
                srchRequest.searchProcessingInfo = srchRequest.searchProcessingInfo ?? new SearchProcessingInfo();

                srchRequest.searchProcessingInfo.sortParams = new List<DM2ContentIndexingMsg.PagingConfig>
                {
                    new DM2ContentIndexingMsg.PagingConfig
                    {
                        sortDirection = DM2ContentIndexingMsg.SortDir.DESC,
                        sortField = "MODIFIEDTIME"
                    }
                };

                SearchParameters disableSortByScoreParam = new SearchParameters { param = "DISABLE_SORT_BY_SCORE", value = "true" };
                srchRequest.searchProcessingInfo.queryParams.Add(disableSortByScoreParam);
                hashTable[disableSortByScoreParam.param.ToLower()] = disableSortByScoreParam;
            }

            // For review-set requests without duplicate-field settings, AddUniqueResultsParam
            // looks at the freshly rebuilt list, which cannot yet hold
            // RETURN_UNIQUE_RESULTS_BY_FIELD. Since its own lookup also finds no duplicate fields,
            // it adds the CV_TURBO_GUID field, and that name goes into the hashtable. A caller's
            // own unique-results param is then dropped by the merge below.
            int reviewSetId = ReviewSetSearchImpl.GetReviewsetId(srchRequest);
            // The duplicate-field lookup runs even when reviewSetId is not positive, but its
            // result is only consulted inside the review-set branch.
            string dedupFields = new dmContainer().getDeDupliateFieldsForSet(reviewSetId);
            if (reviewSetId > 0)
            {
                if (!string.IsNullOrEmpty(dedupFields))
                {
                    GlobalInitializer.getLogger().DebugLvl(strFunc, 2, "Request is for review set with duplicate fields identification. Skipped implicit addition of unique results field.");
                }
                else
                {
                    bool alreadyExists = false;
                    SearchParameters uniqueResultsParam = AddUniqueResultsParam(srchRequest, out alreadyExists);
                    if (!alreadyExists)
                    {
                        hashTable[uniqueResultsParam.param.ToLower()] = uniqueResultsParam;
                    }
                }
            }

            

            // The caller's remaining params are appended last, after all fixed and derived ones,
            // in their original order.
            if (oldQueryParams != null)
            {
                foreach (SearchParameters sp in oldQueryParams)
                {
                    // Null entries and params with blank names are skipped; the name check is
                    // case-insensitive because the keys were lowercased.
                    if(sp != null && !string.IsNullOrWhiteSpace(sp.param) && !hashTable.ContainsKey(sp.param.ToLower()))
                    {
                        srchRequest.searchProcessingInfo.queryParams.Add(sp);
                    }
                }
            } 

            // The timeout param is found by exact, case-sensitive name, and only the first match
            // is checked. A value below the configured default, or one that fails to parse and so
            // reads as 0, is removed so the default applies. Example: with a default of 60000, a
            // requested 30000 removes the param, while 120000 keeps it.
            SearchParameters queryTimeoutParam = srchRequest.searchProcessingInfo.queryParams.Find(p => string.Equals(p.param, "QUERY_TIMEOUT_MS"));
            if (queryTimeoutParam != null)
            {
                int defaultTimeoutInMS = dmConf.getTimeoutInMS();
                int reqestedTimeout = 0;
                int.TryParse(queryTimeoutParam.value?.ToString(), out reqestedTimeout);
                if (reqestedTimeout < defaultTimeoutInMS)
                {
                    srchRequest.searchProcessingInfo.queryParams.Remove(queryTimeoutParam);
                }

            }

            return srchRequest;
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether the param was already
        /// present.
        /// </summary>
        public static SearchParameters AddUniqueResultsParam(CVSearchReq searchRequest)
        {
            bool alreadyExists = false;
            return AddUniqueResultsParam(searchRequest, out alreadyExists);
        }

        /// <summary>
        /// dedupRequired is true when the request's review set has duplicate fields configured. If
        /// the request already has RETURN_UNIQUE_RESULTS_BY_FIELD (matched case-insensitively),
        /// that param is returned, and with dedup it also gets UNIQUE_RESULTS_MODE=SKIP_DUPLICATES
        /// unless one exists. If it is missing and dedup is not required, a CV_TURBO_GUID unique
        /// field is added. If it is missing and dedup is required, nothing is added and null is
        /// returned.
        /// </summary>
        public static SearchParameters AddUniqueResultsParam(CVSearchReq searchRequest, out bool alreadyExists)
        {
            SearchParameters uniqueResultsParam = null;
            alreadyExists = false;
            int reviewSetId = ReviewSetSearchImpl.GetReviewsetId(searchRequest);
            bool dedupRequired = !string.IsNullOrEmpty(new dmContainer().getDeDupliateFieldsForSet(reviewSetId));
            if (searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null)
            {

                uniqueResultsParam = searchRequest.searchProcessingInfo.queryParams.FirstOrDefault(qparam => string.Equals(qparam.param, "RETURN_UNIQUE_RESULTS_BY_FIELD", StringComparison.OrdinalIgnoreCase));
                alreadyExists = uniqueResultsParam != null;

            }

            if (alreadyExists)
            {
                GlobalInitializer.getLogger().DebugLvl("utils:AddUniqueResultsParam", 2, "Search parameter with unique field [{0}] exists in input request.", uniqueResultsParam.value);

                if (dedupRequired)
                {
                    // This presence check is exact and case-sensitive, unlike the case-insensitive
                    // search for the unique-field param above.
                    if (!searchRequest.searchProcessingInfo.queryParams.Any(p => p.param == "UNIQUE_RESULTS_MODE"))
                    {
                        searchRequest.searchProcessingInfo.queryParams.Add(new DM2ContentIndexingMsg.SearchParameters { param = "UNIQUE_RESULTS_MODE", value = "SKIP_DUPLICATES" });
                        GlobalInitializer.getLogger().DebugLvl("utils:AddUniqueResultsParam", 2, "Search parameter UNIQUE_RESULTS_MODE added to request with value = [{0}] as client program did not supply it.", "SKIP_DUPLICATES");
                    }
                }

            }
            else if (!dedupRequired)
            {
                //if dedup is not required then add required aggregation for unique results.
                searchRequest.searchProcessingInfo = searchRequest.searchProcessingInfo ?? new SearchProcessingInfo();
                // Both levels are created when absent so the add cannot hit a null; this branch is
                // the only one that builds them.
                searchRequest.searchProcessingInfo.queryParams = searchRequest.searchProcessingInfo.queryParams ?? new List<SearchParameters>();
                uniqueResultsParam = new SearchParameters { param = "RETURN_UNIQUE_RESULTS_BY_FIELD", value = "CV_TURBO_GUID" };
                searchRequest.searchProcessingInfo.queryParams.Add(uniqueResultsParam);
                GlobalInitializer.getLogger().DebugLvl("utils:AddUniqueResultsParam", 2, "Added unique field search parameter in search request with field: {0}", uniqueResultsParam.value);
            }

            return uniqueResultsParam;
        }


        /// <summary>
        /// Adds result items to the user's default review set, fetched with commcell -1 and with
        /// RSolr required when addToIndexing is set. resultItems is replaced by what
        /// AddItemsReturnResults returns, and the method returns true only when that is non-null.
        /// Exceptions are logged and give false.
        /// </summary>
        public static bool AddGResultInDefaultReviewSet(string userGuid, string queryId, ref GResultItems resultItems,
            EventOperation eventOper, bool addToIndexing)
        {
            string strFuncName = "Utils:AddGResultInDefaultReviewSet";
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Request received.. ");
            bool bReturn = false;

            try
            {
                ContainerItemOpearationReq req = new ContainerItemOpearationReq();
                Container reviewsetContainer = GetDefaultReviewSet(userGuid, -1, addToIndexing);
                req.container = reviewsetContainer;
                req.operationType = ContainerItemOpType.ADD_ITEM;
                req.queryId = queryId;
                req.resultItems = resultItems;
                req.userInfo = new UserInfo();
                req.userInfo.userGuid = userGuid;

                // The event gets the default set as its target only when it has no container GUID
                // yet. A null default set leaves the event unchanged, but the add request is still
                // sent with a null container.
                if (eventOper != null && string.IsNullOrEmpty(eventOper.containerGuid) && reviewsetContainer != null)
                {
                    eventOper.containerGuid = reviewsetContainer.containerGuid;
                    eventOper.paramList = ItemUtils.AddParam(eventOper.paramList, ParamName.TARGET_ID, reviewsetContainer.containerGuid);
                    eventOper.paramList = ItemUtils.AddParam(eventOper.paramList, ParamName.TARGET_NAME, reviewsetContainer.containerName);
                }

                ReviewSet rvSet = new ReviewSet();
                rvSet.eventOperation = eventOper;
                resultItems = rvSet.AddItemsReturnResults(req, true, addToIndexing);
                if (resultItems == null)
                {
                    bReturn = false;
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Add items to Review Set Failed");
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 2, "Items are added to default ReviewSet");
                    bReturn = true;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
                bReturn = false;
            }
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Response sent.. with value :[{0}]", bReturn);

            return bReturn;
        }

        /// <summary>
        /// Returns the subset of gResultItems not already in any of the given containers, or in any
        /// of the user's review sets when containerList is empty. Null comes back for empty input,
        /// an empty container list, a null table or an exception; a table with no rows gives an
        /// empty, non-null result. Items are matched back through temporary GUIDs, and the output
        /// follows the row order the database returns.
        /// </summary>
        internal static GResultItems getGResultItemNotInAnyContainer(GResultItems gResultItems, string userGuid, ArrayList containerList)
        {
            string strFuncName = "Common.Utils::getGResultItemNotInAnyContainer";
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Request received.. ");

            GResultItems returnGResultItems = null;

            try
            {
                if (gResultItems != null && gResultItems.resultItem != null && gResultItems.resultItem.Count > 0)
                {
                    string delimValue = String.Empty;

                    // The container list is flattened into one semicolon-separated string for the
                    // database call.
                    if (containerList != null && containerList.Count > 0)
                        delimValue = ContainerUtils.getDelimitedSeparatedContainers(containerList, Constants.SEMICOLON_SEPARATOR);
                    else
                        delimValue = ContainerUtils.getDelimitedSeparatedContainers(ContainerUtils.GetContainers(null, DM2EntityType.REVIEW_SET, userGuid), Constants.SEMICOLON_SEPARATOR);

                    // An empty delimited string means there are no containers to check against, so
                    // processing stops with null.
                    if (String.IsNullOrEmpty(delimValue))
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Response Sent without processing as REviewSetList is null.. ");
                        return null;
                    }

                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "ReviewSetList : [{0}]", delimValue);

                    if (returnGResultItems == null) returnGResultItems = new GResultItems();
                    if (returnGResultItems.resultItem == null) returnGResultItems.resultItem = new List<GResultItem>();

                    Dictionary<String, GResultItem> resultItemDict = new Dictionary<string, GResultItem>();
                    XmlDocument xmlDocument = new XmlDocument();
                    XmlNode rootNode = xmlDocument.CreateElement("GItems");
                    xmlDocument.AppendChild(rootNode);


                    foreach (GResultItem item in gResultItems.resultItem)
                    {
                        // A fresh GUID per item lets each row be mapped back to the exact item
                        // object, even when two items share file id, offset and commcell number.
                        string guid = Guid.NewGuid().ToString();
                        resultItemDict.Add(guid, item);

                        // For an item with file id 12, offset 34 and commcell 2 this produces
                        // <GItem><GUID>g</GUID><aFileId>12</aFileId><aFileOffset>34</aFileOffset><commCellNumber>2</commCellNumber></GItem>
                        // under the GItems root.
                        XmlNode rootItemNode = xmlDocument.CreateElement("GItem");
                        rootNode.AppendChild(rootItemNode);

                        XmlNode guidNode = xmlDocument.CreateElement("GUID");
                        guidNode.AppendChild(xmlDocument.CreateTextNode(guid));
                        rootItemNode.AppendChild(guidNode);

                        XmlNode aFileId = xmlDocument.CreateElement("aFileId");
                        aFileId.AppendChild(xmlDocument.CreateTextNode(item.aFileId.ToString()));
                        rootItemNode.AppendChild(aFileId);

                        XmlNode aFileOffset = xmlDocument.CreateElement("aFileOffset");
                        aFileOffset.AppendChild(xmlDocument.CreateTextNode(item.aFileOffset.ToString()));
                        rootItemNode.AppendChild(aFileOffset);

                        XmlNode commCellNode = xmlDocument.CreateElement("commCellNumber");
                        commCellNode.AppendChild(xmlDocument.CreateTextNode(item.commcellNo.ToString()));
                        rootItemNode.AppendChild(commCellNode);
                    }

                    StringWriter writer = new StringWriter();
                    xmlDocument.WriteContentTo(new XmlTextWriter(writer));
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "XMl : [{0}]", writer.ToString());
                    // The XML and the delimited container list go to the database, whose rows
                    // carry in their first column the GUIDs of items not found in those
                    // containers.
                    DataTable dt = new dmRestoreBinItem().getResultItemNotInReviewSet(writer.ToString(), delimValue);


                    // A null table turns the whole result into null, while a table with no rows
                    // leaves the empty list created above.
                    if (dt == null || dt.Rows == null)
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Datatable returned is null. So response object is sent as null");
                        returnGResultItems = null;
                    }
                    else if (dt.Rows.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Total number of results : [{0}]", dt.Rows.Count);
                        foreach (DataRow row in dt.Rows)
                        {
                            // if Datacolumns are changed in future  in the SP u_fetch_items_not_in_reviewset, wee need to change this code
                            String guid = row[0] != DBNull.Value ? row[0].ToString() : "";
                            // Blank or unknown GUIDs in the result are ignored, so the output
                            // never contains items that were not in the input.
                            if (!String.IsNullOrEmpty(guid) && resultItemDict.ContainsKey(guid))
                            {
                                returnGResultItems.resultItem.Add(resultItemDict[guid]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
                returnGResultItems = null;
            }
            return returnGResultItems;
        }

        /// <summary>
        /// Adds only items not already in any of the user's review sets, with indexing on. Returns
        /// false for an empty userGuid, when the filter gives null, or when the add fails. Returns
        /// true when the input is empty or every item is already present. Exceptions are logged and
        /// give false.
        /// </summary>
        public static bool addItemsToDefaultReviewSet(string userGuid, string queryId, GResultItems resultItemsReq, EventOperation eventOper)
        {
            string strFuncName = "Common.Utils::addItemsToDefaultReviewSet";
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Request received.. with userGuid : [{0}], queryId : [{1}] ", userGuid, queryId);
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrEmpty(userGuid))
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 2, "The userGuid is null. Cant proceed for adding items to defaultReview Set");
                else
                {
                    if (resultItemsReq != null && resultItemsReq.resultItem != null && resultItemsReq.resultItem.Count > 0)
                    {
                        GResultItems resultItems = null;
                        resultItems = getGResultItemNotInAnyContainer(resultItemsReq, userGuid, null);
                        // This branch also covers a user with no review sets at all: the filter
                        // returns null for an empty container list, so nothing is added and false
                        // is returned.
                        if (resultItems == null || resultItems.resultItem == null)
                        {
                            GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "getGResultItemNotInAnyContainer returned null");
                            isSuccess = false;
                        }
                        else
                        {
                            isSuccess = true;
                            // An empty filtered list counts as success with nothing to add.
                            if (resultItems.resultItem.Count > 0)
                            {
                                GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Total Count to be added to defaultReviewSet : [{0}]", resultItems.resultItem.Count);
                                isSuccess = AddGResultInDefaultReviewSet(userGuid, queryId, ref resultItems, eventOper, true);
                            }
                            else
                                GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "No item will be added to defaultReviewSet as all items already exists in dm2 DB");
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "GResultItems is null or number of items to insert is empty");
                        isSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Response sent.. with value : [{0}]", isSuccess);
            return isSuccess;
        }




        /// <summary>
        /// Converts by XML round-trip: value is encoded with XMLHelper.encode and decoded into a
        /// new destType instance. destType needs a public parameterless constructor for
        /// Activator.CreateInstance; otherwise the exception is logged and null is returned. Null
        /// inputs also give null.
        /// </summary>
        public static object GenericConverter(object value, Type destType)
        {
            string strFuncName = "utils::GenericConverter";
            object convertedObj = null;
            try
            {
                if (value != null && destType != null)
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 3,
                                          "Convert Source Type :[{0}] to DestinationType : [{1}]", value.GetType().FullName.ToString(), destType.FullName.ToString());
                    convertedObj = XMLHelper.ReadXml(XMLHelper.encode(value), Activator.CreateInstance(destType));
                }
                else
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "The input value or destination type for conversion is null ");

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(strFuncName, e);
            }
            return convertedObj;
        }

        /// <summary>
        /// Filters, sorts and pages the rows of a data table.
        /// </summary>
        /// <param name="totalRecordsWithoutPaging">It returns the total records that are available before its being ceased for paging request</param>
        /// <returns></returns>
        public static List<DataRow> performPagingForDataTable(DataTable dt, DM2ContentIndexingDataContract.PagingConfig pageConfig, string filterCond, ref int totalRecordsWithoutPaging)
        {
            // Returns null for a null or row-less table, when the filter matches nothing, or on an
            // exception. totalRecordsWithoutPaging is reset to 0 before counting the filtered rows
            // and is left untouched on the early returns. A null pageConfig becomes limit 10,
            // offset 0 and no sort.
            string strFuncName = "utils::performPagingForDataTable";
            DataRow[] filteredRows = null;
            List<DataRow> filteredRowList = null;
            try
            {
                if (dt == null || dt.Rows.Count <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Input dataTable is null or no rows found to proceed..");
                    return null;
                }
                if (pageConfig == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Paging Config is NULL. Paging config is set to default values");
                    pageConfig = new DM2ContentIndexingDataContract.PagingConfig();
                    pageConfig.limit = 10;
                    pageConfig.offset = 0;
                    pageConfig.sortField = string.Empty;
                }
                if (string.IsNullOrEmpty(filterCond))
                {
                    filterCond = string.Empty;
                }

                // The sort string is the field name followed by asc or desc, the form
                // DataTable.Select expects. An unknown field or a malformed filter makes Select
                // throw, which is logged and yields null.
                string SortColumn = string.Empty;
                if (!string.IsNullOrEmpty(pageConfig.sortField))
                {
                    SortColumn = pageConfig.sortField;
                    if (pageConfig.sortDirection == DM2ContentIndexingDataContract.SortDir.DESC)
                    {
                        SortColumn += " desc";
                    }
                    else
                    {
                        SortColumn += " asc";
                    }
                }

                filteredRows = dt.Select(filterCond, SortColumn);
                totalRecordsWithoutPaging = 0;
                if (filteredRows != null && filteredRows.Length > 0)
                {
                    totalRecordsWithoutPaging = filteredRows.Length;
                    filteredRowList = new List<DataRow>();
                    // Example: 25 matching rows with offset 20 and limit 10 give rows 20 to 24;
                    // offset 30 gives an empty list while the total stays 25.
                    int start = (int)pageConfig.offset;
                    int end = start + (int)pageConfig.limit;
                    // A zero limit makes start equal end, so every matching row is returned
                    // unpaged. The same happens for any offset and limit whose int casts leave end
                    // not above start.
                    if (start < end)
                    {
                        for (int i = start; i < end && i < filteredRows.Length; i++)
                            filteredRowList.Add(filteredRows.GetValue(i) as DataRow);
                    }
                    else
                    {
                        filteredRowList = filteredRows.ToList();
                    }
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "Total number of rows in pagenation :[{0}]", filteredRowList.Count);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            return filteredRowList;
        }



        /// <summary>
        /// Returns text in every case so it can go straight into a log: a fixed message for null,
        /// the unindented XML on success, or the exception message behind a prefix.
        /// </summary>
        public static string EncodeWrapper(object obj)
        {
            string strFunc = "utils::EncodeWrapper";
            string encodedString = string.Empty;
            try
            {
                if (obj == null)
                {
                    encodedString = "Object is null to perform encode";
                    return encodedString;
                }
                else
                {
                    XMLEncoder enc = new XMLEncoder();
                    enc.SetNoIndent();
                    encodedString = enc.encodeObject(obj);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(strFunc, e);
                encodedString = "Exception while encoding: " + e.Message;
            }
            return encodedString;
        }
        /// <summary>
        /// Same contract as EncodeWrapper, but it encodes through the static XMLEncoder.encode with
        /// false instead of an encoder set to no indent.
        /// </summary>
        public static string EncodeWrapperWithIndent(object obj)
        {
            string strFunc = "utils::EncodeWrapperWithIndent";
            string encodedString = string.Empty;
            try
            {
                if (obj == null)
                {
                    encodedString = "Object is null to perform encode";
                    return encodedString;
                }
                else
                {
                    encodedString = XMLEncoder.encode(obj, false);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(strFunc, e);
                encodedString = "Exception while encoding: " + e.Message;
            }
            return encodedString;
        }

        /// <summary>
        /// A null or empty delimiter falls back to Constants.SEMICOLON_SEPARATOR, and a null or
        /// empty list gives an empty string. Example: a list holding a and b with delimiter ","
        /// gives a,b.
        /// </summary>
        public static string GetStringFromList(List<string> strList, string delimiter)
        {
            if (string.IsNullOrEmpty(delimiter))
                delimiter = Constants.SEMICOLON_SEPARATOR;
            if (strList == null || strList.Count <= 0)
                return string.Empty;
            return string.Join(delimiter, strList.ToArray());
        }

        /// <summary>
        /// Modes without a matching case map to SiteMode.SEARCH.
        /// </summary>
        internal static SiteMode GetSiteModeFromMode(CVGuiDataContract.Mode siteMode)
        {
            switch (siteMode)
            {
                case CVGuiDataContract.Mode.SEARCH:
                    return SiteMode.SEARCH;
                case CVGuiDataContract.Mode.HOME:
                    return SiteMode.HOME;
                case CVGuiDataContract.Mode.EDISCOVERY:
                    return SiteMode.EDISCOVERY;
                case CVGuiDataContract.Mode.ADVANCED_SEARCH:
                    return SiteMode.ADVANCED_SEARCH;
                default:
                    return SiteMode.SEARCH;
            }
        }

        /// <summary>
        /// This function computes the bits set in a capability variable and sees if a particular
        /// capability is set or not
        /// </summary>
        /// <param name="bitMaskCapability"></param>
        /// <param name="capability"></param>
        /// <returns></returns>
        public static bool hasCapability(long bitMaskCapability, int capability)
        {
            // capability is a 1-based bit position: capability n tests bit n-1 of the mask.
            // Example: mask 10 (binary 1010) with capability 2 tests value 2 and returns true,
            // while capability 1 tests value 1 and returns false. A mask or capability of zero or
            // less returns false, which includes any mask with the sign bit set.
            string strFunc = "utils:hasCapability";
            bool returnVal = false;
            GlobalInitializer.getLogger().DebugLvl(strFunc, 4, "bitMaskCapability : [{0}], capability : [{1}]", bitMaskCapability, capability);
            try
            {
                if (bitMaskCapability > 0 && capability > 0)
                {
                    // For positions up to 63 the power of two fits in a long and converts from
                    // double exactly.
                    long pow = (long)Math.Pow(2, capability - 1);
                    if ((bitMaskCapability & pow) > 0)
                        returnVal = true;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFunc, ex);
            }
            GlobalInitializer.getLogger().DebugLvl(strFunc, 4, "Return Value : [{0}]", returnVal);
            return returnVal;
        }

        public static List<string> GetADUserGroups(string userNameWithDomain)
        {
            string strFuncName = "utils::GetADUserGroups";

            List<string> userGroups = null;
            if (string.IsNullOrEmpty(userNameWithDomain))
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Invaild User");
                return null;
            }
            string[] userDomainArray = userNameWithDomain.Split('\\');
            if (userDomainArray != null && userDomainArray.Length == 2)
            {
                userGroups = GetADUserGroups(userDomainArray[1], userDomainArray[0]);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Invaild User[{0}]", userNameWithDomain);
                return null;
            }
            return userGroups;
        }

        /// <summary>
        /// Looks up the domain's stored settings and continues only for an Active Directory domain.
        /// It then binds with the domain's service account and reads the groups of Domain\User. Any
        /// failure, including an unknown domain, a failed bind or an exception, returns null.
        /// </summary>
        public static List<string> GetADUserGroups(string userName, string domain)
        {
            string strFuncName = "utils::GetADUserGroups";

            List<string> userGroups = null;

            try
            {
                if (string.IsNullOrEmpty(userName))
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Invaild User");
                    return null;
                }

                if (string.IsNullOrEmpty(domain))
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Invaild Domain");
                    return null;
                }

                // The returned item supplies the service type, AD server, service account and
                // secure-LDAP flag used below.
                UserDomainItem domainItem = new UserDomainItem(userName, domain);
                domainItem = WebUtilities.populateUserDomainInformation(domainItem, true);

                // A domain that is not of the Active Directory service type returns the still-null
                // list.
                if (domainItem.ServiceType != (int)AppMsg.DomainServiceType.DOMAIN_SERVICE_TYPE_ACTIVE_DIRECTORY)
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Unable to find information of Domain[{0}].", domain);
                    return userGroups;
                }

                // The using block disposes the authenticator whether or not the bind succeeds.
                using (DM2WebLib.Security.Authenticator dLogin = new DM2WebLib.Security.Authenticator())
                {
                    dLogin.ADServerName = domainItem.ADServer;

                    // The bind uses the stored service account, not the user's credentials; the
                    // user name only sets the search target afterwards.
                    if (dLogin.AuthenticateAgainstAD(domainItem.ServiceUser, domainItem.ServicePass, domainItem.Domain, domainItem.UseSecureLDAP, 0, ""))
                    {
                        dLogin.SearchUserName = domainItem.Domain + "\\" + domainItem.User;
                        userGroups = WebUtilities.getGroupsFromAD(dLogin, false);
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 1, "Error while getting a Active Directory User/Group information.");
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            if (userGroups == null)
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, "Unbale to get Active Directory Groups for User[{0}] Domain[{1}]", userName, domain);
            }

            return userGroups;
        }

        /// <summary>
        /// Uses the DN name and get the information regarding the User. Response is UserInfo object
        /// </summary>
        /// <param name="DNName"></param>
        /// <returns></returns>
        public static DM2ContentIndexingMsg.UserInfo GetUserInfoFromDNName(string DNName)
        {
            // Returns a UserInfo in every case; blank input or no matching row leaves its fields
            // unset. From the first row it takes the GUID and user name, turning null columns into
            // empty strings. It sets domain only when the row's domain is non-blank, expanded
            // through GetFullDomainInfo.
            string strFuncName = "utils:GetUserInfoFromDNName";
            DM2ContentIndexingMsg.UserInfo retUser = new DM2ContentIndexingMsg.UserInfo();
            try
            {
                GlobalInitializer.getLogger().DebugLvl(strFuncName, 2, " Input DNName [{0}]", DNName);

                if (string.IsNullOrWhiteSpace(DNName) == true)
                {
                    GlobalInitializer.getLogger().DebugLvl(strFuncName, 2, " Input name is empty. Empty object will be returned");
                }
                else
                {
                    dmSecurity ds = new dmSecurity();
                    DataTable dt = ds.GetUserInfoFromDNName(DNName);
                    if (!isDataTableEmpty(dt))
                    {
                        DataRow row = dt.Rows[0];
                        string UserName = (row.Field<string>(dmSecurity.OutColumns_GetUserInfoFromDNName.USER_NAME.ToString()) ?? string.Empty);

                        retUser.userGuid = (row.Field<string>(dmSecurity.OutColumns_GetUserInfoFromDNName.USER_GUID.ToString()) ?? string.Empty);
                        string domainWithInCommCell = (row.Field<string>(dmSecurity.OutColumns_GetUserInfoFromDNName.DOMAIN.ToString()) ?? string.Empty);
                        retUser.userName = UserName;
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 3, "userGuid : [{0}], username : [{1}], domain : [{2}] ", retUser.userGuid, retUser.userName, domainWithInCommCell);
                        if (!string.IsNullOrWhiteSpace(domainWithInCommCell))
                            retUser.domain = WebUtilities.GetFullDomainInfo(domainWithInCommCell);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 2, " No rows returned for the input [{0}]", DNName);
                    }

                    // performance optimization
                    if (GlobalInitializer.getLogger().GetLogLevel() >= (int)DM2ContentIndexingMsg.CV_LOG_LEVEL.LEVEL5)
                    {
                        // EncodeWrapper serializes the whole object, so the level check skips that
                        // work when level 5 logging is off.
                        GlobalInitializer.getLogger().DebugLvl(strFuncName, 5, " UserInfo object : [{0}] ", EncodeWrapper(retUser));
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(strFuncName, ex);
            }
            return retUser;
        }


        /// <summary>
        /// The capability mask is cached per user under CAPABILITY_MASK_FOR_&lt;userGuid&gt;;
        /// doRefresh skips the cache read and overwrites the entry. username and domain only appear
        /// in the log line. A cached value that is not a long is treated as a miss.
        /// </summary>
        public static long GetUserCapability(string userGuid, string username = "", string domain = "", bool doRefresh = false)
        {
            string functionName = "utils:GetUserCapability";

            String cacheKey = string.Format("CAPABILITY_MASK_FOR_{0}", userGuid);
            object cacheValue = DM2Cache.CacheImpl.Get(cacheKey, userGuid);
            // Check in Cache
            long capability = 0;
            if (!doRefresh && cacheValue != null && cacheValue is long)
            {
                capability = (long)cacheValue;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, (int)DM2ContentIndexingMsg.CV_LOG_LEVEL.LEVEL2, "Fetching capability for domain:[{0}] user:[{1}] userguid:[{2}] from db, as cache value is not available", domain, username, userGuid);

                capability = new dmContainer().GetContainerCapability(userGuid);
                // cache it
                DM2Cache.CacheImpl.AddToCustomEntity(cacheKey, capability, userGuid);
            }


            return capability;
        }

        /// <summary>
        /// Uses the DN name and get the information regarding the User. Response is UserInfo object
        /// </summary>
        /// <param name="DNName"></param>
        /// <returns></returns>
        public static DM2ContentIndexingDataContract.UserInfo GetUserInfoFromDNNameDC(string DNName)
        {
            // Returns an empty data-contract UserInfo rather than null when conversion fails;
            // GetUserInfoFromDNName itself never returns null.
            DM2ContentIndexingDataContract.UserInfo retUser = new DM2ContentIndexingDataContract.UserInfo();
            DM2ContentIndexingMsg.UserInfo userInfo = GetUserInfoFromDNName(DNName);
            if (userInfo != null)
            {
                object obj = global::com.pelvevel.biz.common.GenericConverter.Convert(
                    userInfo,
                    typeof(DM2ContentIndexingMsg.UserInfo), typeof(DM2ContentIndexingDataContract.UserInfo));
                if (obj != null && obj is DM2ContentIndexingDataContract.UserInfo)
                {
                    retUser = obj as DM2ContentIndexingDataContract.UserInfo;
                }
            }
            return retUser;
        }

        /// <summary>
        /// A null table counts as empty.
        /// </summary>
        public static bool isDataTableEmpty(DataTable dt)
        {
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as standard Base64; Encoding.GetBytes throws
        /// ArgumentNullException for a null input.
        /// </summary>
        public static string Base64Encode(string input)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
        }

        public static string ModifiedBase64UtlEncode(string input)
        {
            // After Base64 encoding, '+' becomes '-', '/' becomes '_' and the trailing '=' padding is
            // removed. For example "ab+/==" becomes "ab-_".
            return Base64Encode(input).Replace("+", "-").Replace("/", "_").TrimEnd('=');
        }

        public static string getStubInfo(global::com.pelvevel.biz.search.PreviewRequest previewInputs)
        {
            // The stub text starts and ends with the current stub version and carries the archive
            // file as commcell:0:fileId plus the offset. For commcell 2, file id 100 and offset 5
            // the lines are -af 2:0:100 and -of 5. The stub, documentId and SubClientGuid are each
            // passed through ModifiedBase64UtlEncode into si, fg and ag.
            string stubURL = string.Format("CVSTUB_V{0}\n-af {1}:{2}:{3}\n-of {4}\n-at 0\n-cn -1\n-es none\nCVSTUB_V{5}\n",
                          Constants.GALAXY_STUB_CURR_VERSION, previewInputs.commcellNumber, 0, previewInputs.ArchiveFileId, previewInputs.ArchiveFileOffSet, Constants.GALAXY_STUB_CURR_VERSION);

            // documentId and SubClientGuid are encoded before any check, so both must be non-null;
            // an empty string encodes to an empty value.
            string url = string.Format("at={0}&ec=1&si={1}&fg={2}&ag={3}", previewInputs.RecallAppType, ModifiedBase64UtlEncode(stubURL),
                                        ModifiedBase64UtlEncode(previewInputs.documentId), ModifiedBase64UtlEncode(previewInputs.SubClientGuid));

            // The item path goes into op only when there is no document id and a path is present;
            // because of the encoding above, that means documentId is an empty string.
            if (string.IsNullOrEmpty(previewInputs.documentId) && !string.IsNullOrEmpty(previewInputs.itemPath))
            {
                string note = string.Format("&op={0}", ModifiedBase64UtlEncode(previewInputs.itemPath));
                url = url + note;
            }

            return url;
        }


        /// <summary>
        /// Maps the Exceptions which will occur in the Connection Timeout.
        /// </summary>
        /// <param name="webexception"></param>
        /// <returns></returns>
        public static int MapHttpError(WebException webexception)
        {
            // Maps a WebException status to one of four codes by group. Name-resolution, connect,
            // protocol-error, closed-connection and keep-alive failures give 1004. Message-length,
            // pipeline, send, receive and server-protocol failures give 1009. Cache-policy,
            // proxy-prohibition, secure-channel and trust failures give 1010, and every other
            // status gives 1011. A null exception gives 0.
            if (webexception != null)
            {
                if (WebExceptionStatus.NameResolutionFailure == webexception.Status ||
                webexception.Status == WebExceptionStatus.ConnectFailure ||
                webexception.Status == WebExceptionStatus.ProtocolError ||
                webexception.Status == WebExceptionStatus.ProxyNameResolutionFailure ||
                webexception.Status == WebExceptionStatus.ConnectionClosed ||
                webexception.Status == WebExceptionStatus.KeepAliveFailure)
                {
                    return 1004;
                }
                // If the Connection to the CVWebClient is not proper or there is an issue in serialization
                else
                    if (webexception.Status == WebExceptionStatus.MessageLengthLimitExceeded ||
                    webexception.Status == WebExceptionStatus.PipelineFailure ||
                    webexception.Status == WebExceptionStatus.ReceiveFailure ||
                    webexception.Status == WebExceptionStatus.SendFailure ||
                    webexception.Status == WebExceptionStatus.ServerProtocolViolation)
                {
                    return 1009;
                }
                else
                    if (webexception.Status == WebExceptionStatus.RequestProhibitedByCachePolicy ||
                    webexception.Status == WebExceptionStatus.RequestProhibitedByProxy ||
                    webexception.Status == WebExceptionStatus.SecureChannelFailure ||
                    webexception.Status == WebExceptionStatus.TrustFailure)
                {
                    return 1010;
                }

                return 1011;
            }
            return 0;
        }

        public static DM2ContentIndexingDataContract.CVSearchReq ConvertSearchReq(DM2ContentIndexingMsg.CVSearchReq input)
        {
            if (input == null)
                return null;
            // Goes through the common GenericConverter class; a null or failed conversion gives
            // null rather than throwing.
            object retObj = global::com.pelvevel.biz.common.GenericConverter.Convert(input, typeof(DM2ContentIndexingMsg.CVSearchReq), typeof(DM2ContentIndexingDataContract.CVSearchReq));
            if (retObj == null) return null;
            return (DM2ContentIndexingDataContract.CVSearchReq)retObj;
        }

        /// <summary>
        /// True only when the item carries an IS_DRIVE custom property whose value is True (any
        /// case) and its dataType is EXCHANGE_EDGE_DRIVE; only the first IS_DRIVE entry is read.
        /// </summary>
        public static bool isEdgeDriveFolder(GResultItem item)
        {
            bool isDrive = false;
            if (item.customProperties != null && item.customProperties.nameValues != null)
            {
                NameValueMap propLocation = item.customProperties.nameValues.Where(nv => nv.name.Equals("IS_DRIVE", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                isDrive = (propLocation != null && propLocation.value.Equals("True", StringComparison.InvariantCultureIgnoreCase));

                if (isDrive)
                {
                    GlobalInitializer.getLogger().DebugLvl("utils::isEdgeDriveFolder", 5, "Item [{0}] is for edge drive.", item.fileName);
                }
            }

            return isDrive && (item.dataType == (int)databrowseMsg.DataType.EXCHANGE_EDGE_DRIVE);
        }

        /// <summary>
        /// Method to convert the list of DayOfTheWeek (AppMsg.DayOfTheWeek) in to the daysToRun
        /// </summary>
        /// <param name="daysOfTheWeek">List of Days of the week (AppMsg.DayOfTheWeek)</param>
        /// <returns>DaysToRun (TMMsgMsg.DaysToRun) object which contains the days of the week configured</returns>
        public static TMMsgMsg.DaysToRun ConvertToDaysToRun(List<AppMsg.DayOfTheWeek> daysOfTheWeek)
        {
            // Relies on each AppMsg.DayOfTheWeek value having the same number as the
            // System.DayOfWeek day: an entry with value 1 sets Monday because DayOfWeek.Monday is
            // 1. Values not defined in DayOfWeek are skipped, and repeated days simply set the
            // same flag again.
            TMMsgMsg.DaysToRun daysToRun = new TMMsgMsg.DaysToRun();

            DayOfWeek enumDay = DateTime.Now.DayOfWeek;

            foreach (AppMsg.DayOfTheWeek day in daysOfTheWeek)
            {
                if (Enum.IsDefined(typeof(DayOfWeek), (int)day))
                {
                    enumDay = (DayOfWeek)day;

                    switch (enumDay)
                    {
                        case DayOfWeek.Sunday:
                            daysToRun.Sunday = true;
                            break;
                        case DayOfWeek.Monday:
                            daysToRun.Monday = true;
                            break;
                        case DayOfWeek.Tuesday:
                            daysToRun.Tuesday = true;
                            break;
                        case DayOfWeek.Wednesday:
                            daysToRun.Wednesday = true;
                            break;
                        case DayOfWeek.Thursday:
                            daysToRun.Thursday = true;
                            break;
                        case DayOfWeek.Friday:
                            daysToRun.Friday = true;
                            break;
                        case DayOfWeek.Saturday:
                            daysToRun.Saturday = true;
                            break;
                        default:
                            daysToRun.Sunday = true;
                            break;
                    }
                }
            }
            return daysToRun;
        }

        /// <summary>
        /// Method to convert the DaysToRun in to the List of DayOfTheWeek
        /// </summary>
        /// <param name="daysToRun">DaysToRun enocoded in TMMsgMsg.DaysToRun</param>
        /// <returns>List of DayOfTheWeek</returns>
        public static List<AppMsg.DayOfTheWeek> ConvertFromDaysToRun(TMMsgMsg.DaysToRun daysToRun)
        {
            // Lists the set flags in fixed order from Sunday to Saturday, whatever order they were
            // set in; no flags give an empty list.
            List<AppMsg.DayOfTheWeek> daysOfTheWeek = new List<AppMsg.DayOfTheWeek>();

            if (daysToRun.Sunday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Sunday);

            if (daysToRun.Monday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Monday);

            if (daysToRun.Tuesday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Tuesday);

            if (daysToRun.Wednesday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Wednesday);

            if (daysToRun.Thursday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Thursday);

            if (daysToRun.Friday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Friday);

            if (daysToRun.Saturday)
                daysOfTheWeek.Add(AppMsg.DayOfTheWeek.Saturday);
            return daysOfTheWeek;
        }

        /// <summary>
        /// Syncs a user's group memberships to the group names from the SAML response. Organization
        /// groups, found through the user's provider id, are added when their short name matches a
        /// received name (case-insensitive) and removed otherwise. Commcell groups get the same
        /// treatment only when the global flag allows it, the SAML app is not company-owned and no
        /// company name came in. They skip names already handled, and at most one add request and
        /// one remove request are then sent.
        /// </summary>
        public static void AssociateOrganizationUserToOrganizationUserGroup(int userID, List<string> userGroupsReceived,
            uint localeId, string samlAppKey, string companyNameInSamlResponse)
        {
            // If the provider id cannot be read, nothing changes; provider id 0 skips only the
            // organization step.
            int providerID = 0;
            if (!new dmSecurity().GetProviderIdOfUser(userID, ref providerID))
            {
                return;
            }

            AppMsg.GetUserGroupPropertiesResponse response;
            List<CvEntitiesMsg.UserGroupEntity> commcellUserGroupListToAdd = new List<CvEntitiesMsg.UserGroupEntity>();
            List<CvEntitiesMsg.UserGroupEntity> commcellUserGroupListToRemove = new List<CvEntitiesMsg.UserGroupEntity>();
            List<string> alreadyAddedUserGroups = new List<string>();
            if (providerID != 0)
            {
                //getting provider specific user groups
                response = GetUserGroupsforOrganisation(providerID, localeId);
                if (response != null && response.userGroups != null)
                {
                    foreach (AppMsg.GroupInfo groupInfo in response.userGroups)
                    {
                        string userGroupName = groupInfo.userGroupEntity.userGroupName;
                        // Organization group names must contain a backslash, because the part
                        // after it is the short name compared with the SAML names, so Org\Sales
                        // matches Sales. A name without a backslash makes the index throw.
                        userGroupName = userGroupName.Split('\\')[1];
                        groupInfo.userGroupEntity._type_ = CvEntitiesMsg.EntityType.USERGROUP_ENTITY;
                        if (userGroupsReceived.Exists(name => string.Equals(userGroupName, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            //user group needs to be associated with the user
                            commcellUserGroupListToAdd.Add(groupInfo.userGroupEntity);
                            //to avoid the duplicate entitiy id comparison, in the next list rather than using object compration making it as name comparison
                            alreadyAddedUserGroups.Add(userGroupName);
                        }
                        else
                        {
                            //user group needs to be dissociated from the user
                            commcellUserGroupListToRemove.Add(groupInfo.userGroupEntity);
                            // Both matched and unmatched short names are recorded, so the commcell
                            // step below leaves alone any group with one of these names.
                            alreadyAddedUserGroups.Add(userGroupName);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("utils::AssociateOrganizationUserToOrganizationUserGroup", 5, "usergroups is null or Response is null ");
                }
            }
            // The commcell step does not depend on providerID, so it also runs for users outside
            // any organization.
            if (isALLOWSAMLUSERSTOASSOCIATETOCOMMCELLUSERGROUPFlagSet() && !dmSecurity.doesSAMLAppBelongToACompany(samlAppKey) && string.IsNullOrWhiteSpace(companyNameInSamlResponse))
            {
                //only for commcell usergroups scenario
                response = GetCommcellUserGroups(localeId);
                if (response != null && response.userGroups != null)
                {
                    foreach (AppMsg.GroupInfo groupInfo in response.userGroups)
                    {
                        string userGroupName = groupInfo.userGroupEntity.userGroupName;
                        // Commcell names are compared in full against the recorded short names;
                        // with Org\Sales handled above, a commcell group named Sales is neither
                        // added nor removed.
                        if (!alreadyAddedUserGroups.Exists(addedUserGroup => string.Equals(userGroupName, addedUserGroup, StringComparison.OrdinalIgnoreCase)))
                        {
                            if (userGroupsReceived.Exists(name => string.Equals(userGroupName, name, StringComparison.OrdinalIgnoreCase)))
                            {
                                //user group needs to be associated with the user
                                commcellUserGroupListToAdd.Add(groupInfo.userGroupEntity);
                            }
                            else
                            {
                                //user group needs to be dissociated from the user
                                commcellUserGroupListToRemove.Add(groupInfo.userGroupEntity);
                            }
                        }
                    }
                }
            }

            //adding the user to all the usergroups received in the saml response
            if (commcellUserGroupListToAdd.Count > 0)
            {
                // Additions are sent before removals, each as a single batch for all groups in its
                // list.
                associateOrdisassociateUsertoUserGroups(commcellUserGroupListToAdd, userID, localeId, AppMsg.ListOperationType.LIST_ADD);
            }

            //removing the user from the user-groups that are not received in the saml response
            if (commcellUserGroupListToRemove.Count > 0)
            {
                associateOrdisassociateUsertoUserGroups(commcellUserGroupListToRemove, userID, localeId, AppMsg.ListOperationType.LIST_REMOVE);
            }
        }

        /// <summary>
        /// The flag defaults to true; only a stored value of false, in any case and after trimming,
        /// turns it off. The result is cached under the same key with no user scope, so the
        /// database is read once until the cache drops the entry.
        /// </summary>
        private static bool isALLOWSAMLUSERSTOASSOCIATETOCOMMCELLUSERGROUPFlagSet()
        {
            bool result = true;
            object cacheValue = DM2Cache.CacheImpl.Get("allowSAMLUsersToAssociateToCommcellUserGroup");

            if (cacheValue != null)
            {
                // Convert.ToBoolean reads back the bool stored by the Add call below.
                result = Convert.ToBoolean(cacheValue);
                GlobalInitializer.getLogger().DebugLvl("utils::isALLOWSAMLUSERSTOASSOCIATETOCOMMCELLUSERGROUPFlagSet", 20, "{0} global param read from cache {1} ",
                    "allowSAMLUsersToAssociateToCommcellUserGroup", result);
            }
            else
            {
                string flagValueInDB = getGlobalParamEntry("allowSAMLUsersToAssociateToCommcellUserGroup");
                if (flagValueInDB.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    result = false;
                }

                DM2Cache.CacheImpl.Add("allowSAMLUsersToAssociateToCommcellUserGroup", result);
            }
            return result;
        }

        /// <summary>
        /// Returns the trimmed stored value, or an empty string when nothing is stored, so callers
        /// can call string methods on the result without a null check.
        /// </summary>
        public static string getGlobalParamEntry(string keyName)
        {
            string output = string.Empty;
            string valueInDB = dmSecurity.readGlobalParam(keyName);
            if (!string.IsNullOrEmpty(valueInDB))
            {
                output = valueInDB.Trim();
                GlobalInitializer.getLogger().DebugLvl("utils::getGlobalParamEntry", 5, "{0} global param read from DB. Value is {1} ", keyName, output);
            }
            return output;
        }

        /// <summary>
        /// Asks, at property level 1, for the groups under the given organization provider, whether
        /// or not the user is associated with them.
        /// </summary>
        public static AppMsg.GetUserGroupPropertiesResponse GetUserGroupsforOrganisation(int OrganisationId, uint localeId)
        {
            AppMsg.GetUserGroupPropertiesRequest req = new AppMsg.GetUserGroupPropertiesRequest();
            req.level = AppMsg.ListPropertyLevels.LIST_PROPERTY_LEVELS_1;
            req.flag = AppMsg.UserGroupFilterFlag.ShowAssociatedOrUnassociatedGroups;
            req.parentProvider = new CvEntitiesMsg.ProviderEntity();
            req.parentProvider._type_ = CvEntitiesMsg.EntityType.EMCustomer;
            req.parentProvider.providerId = OrganisationId;
            string strXML = XMLEncoder.encode(req);

            return GetUserGroupPropertiesResponse(strXML, localeId);
        }

        /// <summary>
        /// Asks for associated groups with no provider filter; used for the commcell-level step of
        /// the SAML group sync.
        /// </summary>
        public static AppMsg.GetUserGroupPropertiesResponse GetCommcellUserGroups(uint localeId)
        {
            AppMsg.GetUserGroupPropertiesRequest req = new AppMsg.GetUserGroupPropertiesRequest();
            req.level = AppMsg.ListPropertyLevels.LIST_PROPERTY_LEVELS_1;
            req.flag = AppMsg.UserGroupFilterFlag.ShowAssociatedGroups;
            string strXML = XMLEncoder.encode(req);

            return GetUserGroupPropertiesResponse(strXML, localeId);
        }

        /// <summary>
        /// The handler call replaces strXML with the response XML through the ref argument. Success
        /// needs a zero return code and a blank strConverted; otherwise null is returned, which
        /// callers treat as no groups.
        /// </summary>
        private static AppMsg.GetUserGroupPropertiesResponse GetUserGroupPropertiesResponse(string strXML, uint localeId)
        {
            string strConverted = string.Empty;
            GlobalInitializer.getLogger().DebugLvl("utils::GetUserGroupPropertiesResponse", 5, "Request for GetUserGroupProperties is [{0}] : ", strXML);
            AppMsg.GetUserGroupPropertiesResponse response = null;
            var xmlHandler = new CVManaged.XMLHandlerManaged();
            if (xmlHandler.handleXMLReq_Service(1u, localeId, 510516894u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
            {
                response = new AppMsg.GetUserGroupPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                GlobalInitializer.getLogger().DebugLvl("utils::GetUserGroupPropertiesResponse", 5, "Response from GetUserGroupPropertiesRequest is [{0}] : ", strXML);
            }
            return response;
        }

        /// <summary>
        /// Sends a single group with a single user and LIST_ADD; on success the first response
        /// entry's error code decides the result, true when it is 0.
        /// </summary>
        public static bool AddUserIntoUserGroup(int userGroupId, int userId, uint localeId, ref string errorString)
        {
            AppMsg.UpdateUserGroupPropertiesRequest req = new AppMsg.UpdateUserGroupPropertiesRequest();
            AppMsg.UpdateUserGroupPropertiesResponse response = null;
            bool retVal = false;
            req.groups = new List<AppMsg.GroupInfo>();
            AppMsg.GroupInfo gprInfo = new AppMsg.GroupInfo();
            req.groups.Add(gprInfo);
            gprInfo.userGroupEntity = new CvEntitiesMsg.UserGroupEntity();
            gprInfo.userGroupEntity.userGroupId = userGroupId;
            List<CvEntitiesMsg.UserEntity> users = new List<CvEntitiesMsg.UserEntity>();
            CvEntitiesMsg.UserEntity userEntity = new CvEntitiesMsg.UserEntity();
            users.Add(userEntity);
            userEntity.userId = userId;
            gprInfo.users = users;
            gprInfo.usersOperationType = AppMsg.ListOperationType.LIST_ADD;
            string strXML = XMLHelper.encode(req);
            string strConverted = string.Empty;
            GlobalInitializer.getLogger().DebugLvl("utils::AddUserIntoUserGroup", 10, "UpdateUserGroupPropertiesRequest is [{0}] : ", strXML);
            var xmlHandler = new CVManaged.XMLHandlerManaged();
            if (xmlHandler.handleXMLReq_Service(1u, localeId, 509239953u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
            {
                response = new AppMsg.UpdateUserGroupPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                GlobalInitializer.getLogger().DebugLvl("utils::AddUserIntoUserGroup", 10, "Response from UpdateUserGroupPropertiesRequest is [{0}] : ", strXML);
                AppMsg.GenericEntityResponse groupResponse = response.response[0];
                errorString = groupResponse.errorString;
                retVal = groupResponse.errorCode == 0;
            }
            errorString = strXML;
            return retVal;
        }

        /// <summary>
        /// to associate an user to many user-groups (or) to dissociate an user from many user-groups (or) to add an user to the given usergroups discarding the existing usergroups
        /// </summary>
        /// <param name="userGroups"> list of user groups to associate or dissociate</param>
        /// <param name="userId"> the id of the user for whom this operation needs to be performed</param>
        /// <param name="localeId"></param>
        /// <param name="operationType"> AppMsg.ListOperationType </param>
        /// <returns></returns>
        public static AppMsg.UpdateUserPropertiesResponse associateOrdisassociateUsertoUserGroups(List<CvEntitiesMsg.UserGroupEntity> userGroups, int userId, uint localeId,
            AppMsg.ListOperationType operationType)
        {
            // Sends one user update whose regular and external group lists both use operationType
            // with the given groups. Returns the decoded response, or null when the handler
            // returns non-zero or reports anything in strConverted.
            // AssociateOrganizationUserToOrganizationUserGroup does not inspect the result.
            AppMsg.UpdateUserPropertiesRequest request = new AppMsg.UpdateUserPropertiesRequest();
            request.users = new List<AppMsg.UserInfo>();
            AppMsg.UserInfo user = new AppMsg.UserInfo();
            user.userEntity = new CvEntitiesMsg.UserEntity();
            user.userEntity._type_ = CvEntitiesMsg.EntityType.USER_ENTITY;
            user.userEntity.userId = userId;
            user.associatedExternalUserGroupsOperationType = operationType;
            user.associatedUserGroupsOperationType = operationType;
            user.associatedUserGroups = userGroups;
            request.users.Add(user);

            string strXML = DM2WebLib.XMLHelper.encode(request);
            string strConverted = string.Empty;
            GlobalInitializer.getLogger().DebugLvl("utils::associateOrdisassociateUsertoUserGroups", 10, "UpdateUserPropertiesRequest is [{0}] : ", strXML);
            AppMsg.UpdateUserPropertiesResponse response = null;
            var xmlHandler = new CVManaged.XMLHandlerManaged();
            if (xmlHandler.handleXMLReq_Service(1u, localeId, 516806632u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
            {
                response = new AppMsg.UpdateUserPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                GlobalInitializer.getLogger().DebugLvl("utils::associateOrdisassociateUsertoUserGroups", 5, "Response from UpdateUserPropertiesRequest is [{0}] : ", strXML);
            }
            return response;
        }

        /// <summary>
        /// A database check on the SAML app decides whether the user should be mapped and supplies
        /// the provider id and name. If so, the user is created under that provider. Users with no
        /// company name are then added to the app's default group, while company users succeed
        /// directly. username and userId come back through the ref arguments set by CreateUser.
        /// </summary>
        public static bool checkRedirectRuleAndCreateUser(string samlAppKey, uint localeId, string email, string userGuidReceivedInSamlToken,
            string companyNameFromSamlResponse, ref string username, ref int userId, ref string errorString)
        {
            string providerNameFromSAMLApp = string.Empty;
            int providerId = 0;
            bool isMappingToBeDone = false, retValue = false;
            // The rule check receives username, email and the company name and fills
            // isMappingToBeDone, providerId and providerNameFromSAMLApp through ref.
            if (!new dmSecurity().checkRedirectRuleEnabledOnSamlApp(samlAppKey, email, username, ref isMappingToBeDone, ref providerId, ref providerNameFromSAMLApp, companyNameFromSamlResponse))
            {
                errorString = "couldn't check the redirection Rule";
                GlobalInitializer.getLogger().DebugLvl("checkRedirectRuleAndCreateUser", 1, "error in checking redirection Rule. Parameters are: Saml app key [{0}],username [{1}], email [{2}].",
                    samlAppKey, username, email);
                retValue = false;
            }
            if (isMappingToBeDone)
            {
                // CreateUser may rewrite username, for example by adding the provider's domain
                // prefix, before it comes back through ref.
                if (CreateUser(email, localeId, providerNameFromSAMLApp, providerId, userGuidReceivedInSamlToken, ref username, ref userId) == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("checkRedirectRuleAndCreateUser", 5, "user {0} has been created successfully under provider having id {1} and name {2}",
                        string.IsNullOrWhiteSpace(email) ? username : email, providerId, providerNameFromSAMLApp);
                    //Associating the only the Non-Organization users i.e the users associated to provider Id = 0 to the user group Received of the Saml app
                    if (string.IsNullOrWhiteSpace(companyNameFromSamlResponse))
                    {
                        retValue = AddUserToDefaultUserGroupOfSamlApp(samlAppKey, userId, localeId, ref errorString);
                    }
                    else
                    {
                        retValue = true;
                    }
                }
                else
                {
                    errorString = string.Format("user creation failed for {0}.", string.IsNullOrWhiteSpace(email)? username: email);
                    GlobalInitializer.getLogger().DebugLvl("checkRedirectRuleAndCreateUser", 1, errorString);
                    retValue = false;
                }
            }
            else
            {
                errorString = string.Format("user having username [{0}],email [{1}] is not having redirect rule configured in the Saml app key [{2}]", username, email, samlAppKey);
                GlobalInitializer.getLogger().DebugLvl("checkRedirectRuleAndCreateUser", 1, errorString);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// A SAML app with no user group id configured counts as success; only a failed add into a
        /// configured group returns false.
        /// </summary>
        private static bool AddUserToDefaultUserGroupOfSamlApp(string samlAppKey, int userId, uint localeId, ref string errorString)
        {
            bool retVal = true;
            int userGroupId = getUserGroupIdToAssociateTheAutoCreatedUserFromTheSamlApp(samlAppKey);

            if (userGroupId > 0)
            {
                retVal = AddUserIntoUserGroup(userGroupId, userId, localeId, ref errorString);
            }
            else
            {
                retVal = true;
                GlobalInitializer.getLogger().DebugLvl("AddUserToDefaultUserGroupOfSamlApp", 2, "user [userId:{0}] was created but default usergroup was not associated or usergroup association failed.",
                    userId);
            }
            return retVal;
        }

        /// <summary>
        /// Creates the user based on the given user info. There needs to be either username or email. Locale id is optional but recommended to be passed
        /// </summary>
        /// <param name="localeId"></param>
        /// <returns>Success is 0</returns>
        public static int CreateUser(string emailId, uint localeId, string domainName, int domainId, string receivedUserguid, ref string username, ref int userId)
        {
            AppMsg.CreateUserRequest req = new AppMsg.CreateUserRequest();
            req.users = new List<AppMsg.UserInfo>();
            AppMsg.UserInfo newUser = new AppMsg.UserInfo();

            GlobalInitializer.getLogger().DebugLvl("utils::CreateUser", 10, "supplied parameters for user creation are username [{0}], email [{1}], localeId [{2}], domainName [{3}]", username, emailId, localeId, domainName);

            // At least one of username and email is required; both blank returns 1 before any
            // request is built.
            if (string.IsNullOrWhiteSpace(username) && string.IsNullOrWhiteSpace(emailId))
            {
                GlobalInitializer.getLogger().DebugLvl("utils::CreateUser", 10, "User creation failed. username [{0}] and email [{1}] both cannot be null.", username, emailId);
                return 1;
            }

            if (string.IsNullOrWhiteSpace(username))
            {
                if (domainId == 0)
                {
                    username = emailId;
                }
                else
                {
                    // Split('@')[0] takes everything before the first @, or the whole email when
                    // there is none.
                    username = string.IsNullOrWhiteSpace(domainName) ? emailId : domainName + "\\" + emailId.Split('@')[0];
                }
            }
            else if (!string.IsNullOrWhiteSpace(domainName))
            {
                if (username.Contains("\\"))
                {
                    if (!domainName.Equals(username.Split('\\')[0], StringComparison.OrdinalIgnoreCase))
                    {
                        GlobalInitializer.getLogger().DebugLvl("utils::CreateUser", 1, "domain name present in username [{0}] doesn't match with the domainName [{1}]", username, domainName);
                        return 1;
                    }
                }
                else
                {
                    // A bare username stays bare when domainId is 0, even though a domain name was
                    // given.
                    if (domainId != 0)
                    {
                        username = domainName + "\\" + username;
                    }
                }
            }

            newUser.userEntity = new CvEntitiesMsg.UserEntity();
            // A GUID from the SAML token is carried over onto the new user entity; otherwise
            // userGUID is left unset in the request.
            if (!string.IsNullOrWhiteSpace(receivedUserguid))
            {
                newUser.userEntity.userGUID = receivedUserguid;
            }

            newUser.email = emailId;
            newUser.userEntity.userName = username;
            string plainString = "||#5!ENCODED_PASSWORD_PLACEHOLDER";
            newUser.password = System.Text.Encoding.UTF8.GetBytes(plainString); // returning encoded string.. thus not modifying UMDS service

            newUser.enableUser = true;
            req.users.Add(newUser);
            string strXML = XMLHelper.encode(req);
            string strConverted = string.Empty;
            AppMsg.CreateUserResponse response = null;
            var xmlHandler = new CVManaged.XMLHandlerManaged();
            if (xmlHandler.handleXMLReq_Service(1u, localeId, 506717576u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
            {
                response = new AppMsg.CreateUserResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                GlobalInitializer.getLogger().DebugLvl("utils::CreateUser", 10, "Response from CreateUserRequest is [{0}] : ", strXML);
                // Exactly one response entry is required. userId is filled only when that entry's
                // error code is 0, and the code is returned either way.
                if (response != null && response.response.Count == 1)
                {
                    if (response.response.First().errorCode == 0)
                    {
                        userId = response.response.First().entity.userId;
                    }
                    return Convert.ToInt32(response.response.First().errorCode);
                }
            }
            GlobalInitializer.getLogger().DebugLvl("utils::CreateUser", 1, "User [{0}] creation failed", username);
            return 1;
        }

        /// <summary>
        /// Reads the SAML app's stored properties XML and returns the value of the first entry
        /// named exactly userGroupId (case-sensitive). Returns -1 when there are no properties,
        /// when the key is missing, or when decoding or parsing throws.
        /// </summary>
        private static int getUserGroupIdToAssociateTheAutoCreatedUserFromTheSamlApp(string samlAppKey)
        {
            try
            {
                string samlDescriptorProps = new dmSecurity().getPropsOfTheSamlApp(samlAppKey);
                if (samlDescriptorProps == null)
                {
                    return -1;
                }
                AppMsg.NameValueMaps properties = new AppMsg.NameValueMaps();
                XmlManagedMsg.XMLDecoder.ReadXml(samlDescriptorProps, properties);
                foreach (AppMsg.NameValueMap nameValuePair in properties.nameValues)
                {
                    if (nameValuePair.name.Equals("userGroupId"))
                    {
                        return int.Parse(nameValuePair.value);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("error in user group association", ex);
            }

            GlobalInitializer.getLogger().DebugLvl("getUserGroupIdToAssociateTheAutoCreatedUserFromTheSamlApp", 1, "Couldn't fetch userGroupId/it is not set from/in the saml app having app key [{0}]", samlAppKey);

            return -1;
        }

        /// <summary>
        /// A simpler creation path: the username falls back to the email with no domain handling,
        /// and the request goes through handleXMLReq rather than handleXMLReq_Service. It returns
        /// the first response entry's error code, or 1 when the call fails or no entries come back,
        /// and does not report the new user id.
        /// </summary>
        public static int createSAMLUser(string emailId, string username, uint localeId)
        {
            AppMsg.CreateUserRequest req = new AppMsg.CreateUserRequest();
            req.users = new List<AppMsg.UserInfo>();
            AppMsg.UserInfo newUser = new AppMsg.UserInfo();

            if (string.IsNullOrWhiteSpace(username))
            {
                username = emailId;
            }

            newUser.userEntity = new CvEntitiesMsg.UserEntity();
            newUser.email = emailId;
            newUser.userEntity.userName = username;
            string plainString = "||#5!ENCODED_PASSWORD_PLACEHOLDER";
            newUser.password = System.Text.Encoding.UTF8.GetBytes(plainString); // returning encoded string.. thus not modifying UMDS service

            newUser.enableUser = true;

            req.users.Add(newUser);
            string strXML = XMLHelper.encode(req);
            string strConverted = string.Empty;
            AppMsg.CreateUserResponse response = null;
            var xmlHandler = new CVManaged.XMLHandlerManaged();
            if (xmlHandler.handleXMLReq(1u, localeId, 506717576u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
            {
                response = new AppMsg.CreateUserResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                GlobalInitializer.getLogger().DebugLvl("utils::createSAMLUser", 10, "Response from CreateUserRequest is [{0}] : ", strXML);
                if (response != null && response.response.Count > 0)
                {
                    return Convert.ToInt32(response.response.First().errorCode);
                }
            }
            return 1;
        }

        /// <summary>
        /// Adds the user to the SAML app's laptop user group when the database reports one, through
        /// a single LIST_ADD request with locale 0. Returns true only when that request succeeds;
        /// no configured group, a failed request or an exception all give false.
        /// </summary>
        public static bool checkAndAutoAssociateTheUserToTheLaptopUsersGroup(int userId, string samlAppKey)
        {
            int userGroupId = 0;
            try
            {
                if (new dmSecurity().checkAndGetLaptopUserGroupId(samlAppKey, ref userGroupId))
                {
                    {
                        AppMsg.UpdateUserPropertiesRequest request = new AppMsg.UpdateUserPropertiesRequest();
                        request.users = new List<AppMsg.UserInfo>();
                        AppMsg.UserInfo user = new AppMsg.UserInfo();
                        user.userEntity = new CvEntitiesMsg.UserEntity();
                        CvEntitiesMsg.UserGroupEntity userGroupEntity = new CvEntitiesMsg.UserGroupEntity();
                        userGroupEntity.userGroupId = userGroupId;
                        List<CvEntitiesMsg.UserGroupEntity> userGroups = new List<CvEntitiesMsg.UserGroupEntity>();
                        userGroups.Add(userGroupEntity);
                        user.userEntity.userId = userId;
                        user.associatedUserGroupsOperationType = AppMsg.ListOperationType.LIST_ADD;
                        user.associatedUserGroups = userGroups;
                        request.users.Add(user);
                        string strXML = DM2WebLib.XMLHelper.encode(request);
                        string strConverted = string.Empty;
                        GlobalInitializer.getLogger().DebugLvl("utils::checkAndAutoAssociateTheUserToTheLaptopUsersGroup", 10, "UpdateUserPropertiesRequest is [{0}] : ", strXML);
                        AppMsg.UpdateUserPropertiesResponse response = null;
                        var xmlHandler = new CVManaged.XMLHandlerManaged();
                        if (xmlHandler.handleXMLReq(1u, 0u, 516806632u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
                        {
                            response = new AppMsg.UpdateUserPropertiesResponse();
                            XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                            GlobalInitializer.getLogger().DebugLvl("utils::checkAndAutoAssociateTheUserToTheLaptopUsersGroup", 5, "Response from UpdateUserPropertiesRequest is [{0}] : ", strXML);
                            return true;
                        }
                        GlobalInitializer.getLogger().DebugLvl("utils::checkAndAutoAssociateTheUserToTheLaptopUsersGroup", 1, "Error in adding the user to Laptop user group. Reason [{0}]: ", strConverted);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("error in user group association", ex);
            }
            return false;
        }


        /// <summary>
        /// Copies known attribute names (trimmed, case-sensitive) from the login request's special
        /// inputs into the ref arguments. Arguments whose names are absent keep the caller's
        /// values, and a later duplicate overwrites an earlier one. Entries with a null name, or
        /// with neither a value nor values, are skipped.
        /// </summary>
        public static void extractSamlAttributesFromNameValueMap(CheckCredentialReq loginRequest, ref string samlAppKey, ref List<string> userGroups, ref string username, ref string userGuid, ref string email, ref string sid, ref string objectID, ref string companyName)
        {
            if (loginRequest.specialInputs != null && loginRequest.specialInputs.nameValues != null)
            {
                List<DM2ContentIndexingDataContract.NameValueMap> receivedParamsList = loginRequest.specialInputs.nameValues;
                foreach (DM2ContentIndexingDataContract.NameValueMap nvMap in receivedParamsList)
                {
                    if (nvMap != null && nvMap.name != null && (!string.IsNullOrWhiteSpace(nvMap.value) || (nvMap.values != null && nvMap.values.Count > 0)))
                    {
                        switch (nvMap.name.Trim())
                        {
                            case "samlAppKey":
                                samlAppKey = nvMap.value;
                                GlobalInitializer.getLogger().DebugLvl("utils::extractSamlAttributesFromNameValueMap", 10, "SAML app key found in Login request: {0}", samlAppKey);
                                break;

                            case "idpUserGroups":
                                // userGroups then refers to the request's own list object, so
                                // later changes made through it also change the request.
                                userGroups = nvMap.values;
                                break;
                            case "username":
                                username = nvMap.value;
                                break;
                            case "userguid":
                                userGuid = nvMap.value;
                                break;
                            case "Email":
                                email = nvMap.value;
                                break;
                            case "SID":
                                // The SID value is decoded with XMLDecoder.ReadXml only as a
                                // check. The raw string is what ends up in sid, and a decode
                                // exception sets sid to null.
                                string jsonString = nvMap.value;
                                AppMsg.ADSIDInfo sidinfo = new AppMsg.ADSIDInfo();
                                if (!string.IsNullOrWhiteSpace(jsonString))
                                {
                                    sidinfo = new AppMsg.ADSIDInfo();
                                }
                                try
                                {
                                    XmlManagedMsg.XMLDecoder.ReadXml(jsonString, sidinfo);
                                    sid = jsonString;
                                }
                                catch (Exception ex)
                                {
                                    GlobalInitializer.getLogger().logException("utils::extractSamlAttributesFromNameValueMap", ex);
                                    sid = null;
                                }
                                break;
                            case "ObjectID":
                                objectID = nvMap.value;
                                break;
                            case "companyName":
                                companyName = nvMap.value;
                                GlobalInitializer.getLogger().DebugLvl("utils::extractSamlAttributesFromNameValueMap", 10, "Company Name is found in Saml request: {0}", companyName);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Scans the provider table for a case-insensitive name match and returns the first
        /// matching id; null or empty names, no table and no match all give 0.
        /// </summary>
        public static int GetProviderIdFromProviderName(string providerName)
        {
            string functionName = "getProviderIdFromProviderName";
            if (!string.IsNullOrEmpty(providerName))
            {
                DataTable dt = WebUtilities.GetProviders();
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        //we have to compare the case non-sensitively
                        if (string.Equals(row[dmSecurity.Columns_GetProviders.PROVIDER_NAME.ToString()].ToString(),
                            providerName, StringComparison.OrdinalIgnoreCase))
                        {
                            int id = int.Parse(row[dmSecurity.Columns_GetProviders.PROVIDER_ID.ToString()].ToString());
                            GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Got provider Id {0} from provider name {1}",
                                id, providerName);
                            return id;
                        }
                    }
                }
            }
            GlobalInitializer.getLogger().DebugLvl(functionName, 3, "There is no umdsprovider with name {0}", providerName);
            return 0;
        }

        /// <summary>
        /// The Base64 text is decoded, decrypted with a helper initialized with the CommServer
        /// GUID, and parsed as AutoLoginMessage JSON. The timestamp must be within 500 seconds of
        /// now in either direction and the user name non-blank; then username is set and true is
        /// returned. Every other outcome sets errorString, logs it at level 1 and returns false.
        /// Convert.FromBase64String throws FormatException on invalid input, which this method does
        /// not catch.
        /// </summary>
        public static bool ExtractUserNameFromEncryptedMessage(DM2ContentIndexingDataContract.AutoLoginInfo loginInfo, ref string errorString, ref string username)
        {
            /*
			 * The decrypted message is JSON holding the user name ("userName")
			 * and the current time in UNIX/epoch seconds ("timeStamp").
			 */
            if (loginInfo.encryptedMessage != null)
            {
                GlobalInitializer.getLogger().DebugLvl("utils::ExtractFromEncryptedMessage", 10, "Encrypted Message received with length : [{0}]", loginInfo.encryptedMessage.Length);
                byte[] encryptedMessage = Convert.FromBase64String(loginInfo.encryptedMessage);

                CryptoHelper helper = new CryptoHelper();

                // If the helper cannot be initialized, decryption is not attempted.
                if (helper.init(dmSecurity.GetCommServerGuid()))
                {
                    GlobalInitializer.getLogger().DebugLvl("utils::ExtractFromEncryptedMessage", 10, "Decrypted JSON String : [{0}]", helper.DecryptStringFromBytes(encryptedMessage));
                    // The message is decrypted a second time for parsing; the first decryption
                    // only fed the log line.
                    utils.AutoLoginMessage autoLoginMessage = DM2WebLib.JsonHelper.Deserialize<utils.AutoLoginMessage>(helper.DecryptStringFromBytes(encryptedMessage));
                    if (autoLoginMessage != null)
                    {
                        // Seconds since the Unix epoch in UTC, truncated to int, the same unit as
                        // the message's timeStamp.
                        int currentTimeStamp = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
                        int messageTimeStamp = autoLoginMessage.timeStamp;
                        int diff = Math.Abs(currentTimeStamp - messageTimeStamp);
                        GlobalInitializer.getLogger().DebugLvl("utils::ExtractFromEncryptedMessage", 10, "Time Delay : [{0}]", diff);
                        // Example: with the current time at 1000000 seconds, a message stamped
                        // 999600 has diff 400 and passes, while 999400 has diff 600 and is
                        // rejected as timed out.
                        if (diff < 500)
                        {
                            if (!string.IsNullOrWhiteSpace(autoLoginMessage.userName))
                            {
                                username = autoLoginMessage.userName;
                                return true;
                            }
                            errorString = "Invalid UserName format in request message..";
                        }
                        else
                            errorString = "Request Timed out.";
                    }
                    else
                        errorString = "Unable to Parse JSON Request.";
                }
                else
                    errorString = "Error In retrieving information from request message";
            }
            else
                errorString = "invalid request message";

            if (!string.IsNullOrEmpty(errorString))
                GlobalInitializer.getLogger().DebugLvl("utils::ExtractFromEncryptedMessage", 1, errorString);
            return false;
        }


        /// <summary>
        /// Applies post-login updates in order: SID, object id, group sync when groups came in,
        /// then the email or username saved for GUID login, whose error string is ignored.
        /// userGroups must be non-null because its Count is read directly. forcePasswordChange is
        /// always cleared on returnResp.
        /// </summary>
        internal static void postSAMLLoginOperations(int userId, string sid, string objectID, int localeId,
            List<string> userGroups, string emailorUsernameSavedForGUIDLogin,
            DM2ContentIndexingDataContract.CheckCredentialResp returnResp, string samlAppKey, string companyNameInSamlResponse)
        {
            if (!string.IsNullOrWhiteSpace(sid))
            {
                dmSecurity.ConfigureUserSID(userId, sid);
            }

            if (!string.IsNullOrWhiteSpace(objectID))
            {
                dmSecurity.UpdateObjectID(userId, objectID);
            }

            if (userGroups.Count > 0)
            {
                AssociateOrganizationUserToOrganizationUserGroup(userId, userGroups, (uint)localeId, samlAppKey, companyNameInSamlResponse);
            }

            if (!string.IsNullOrWhiteSpace(emailorUsernameSavedForGUIDLogin))
            {
                string errorString = string.Empty;
                UpdateEmailOrUsernameForTheGivenUserId(userId, emailorUsernameSavedForGUIDLogin, ref errorString);
            }
            returnResp.forcePasswordChange = false;
        }

        /// <summary>
        /// A value containing @ updates the email; anything else updates the login name. A login
        /// name without a backslash borrows the domain prefix from the user's current name, so
        /// current DOM\old and new value new give DOM\new. Returns the first response entry's error
        /// code, or 1 when the handler call fails. On any non-zero result, a missing error string
        /// gets a generic message.
        /// </summary>
        private static int UpdateEmailOrUsernameForTheGivenUserId(int userId, string emailOrUsernameToUpdate, ref string errorString, uint localeId = 0)
        {
            int retErrorCode = 1;

            AppMsg.UpdateUserPropertiesRequest req = new AppMsg.UpdateUserPropertiesRequest();
            req.users = new List<AppMsg.UserInfo>();
            AppMsg.UserInfo userInfoToUpdate = new AppMsg.UserInfo();

            userInfoToUpdate.userEntity = new CvEntitiesMsg.UserEntity();
            userInfoToUpdate.userEntity._type_=CvEntitiesMsg.EntityType.USER_ENTITY;
            userInfoToUpdate.userEntity.userId = userId;

            if (emailOrUsernameToUpdate.Contains("@"))//doing this to check whether it is a username or an email. if not it doesn't have @ in it
            {
                userInfoToUpdate.email = emailOrUsernameToUpdate;
                GlobalInitializer.getLogger().DebugLvl("utils::UpdateEmailOrUsernameForTheGivenUserId", 10, "updating email of the user id [{0}] to [{1}]", userId, emailOrUsernameToUpdate);
            }
            else
            {
                string emailWithoutDomainName = emailOrUsernameToUpdate;
                if (!emailOrUsernameToUpdate.Contains("\\"))
                {
                    string userName = dmSecurity.getUserNameFromUserId(userId);
                    if (userName.Contains("\\"))
                    {
                        emailWithoutDomainName = userName.Split('\\')[0] + "\\" + emailWithoutDomainName;
                    }
                }

                GlobalInitializer.getLogger().DebugLvl("utils::UpdateEmailOrUsernameForTheGivenUserId", 10, "updating login name of the user id [{0}] to [{1}]", userId, emailWithoutDomainName);
                userInfoToUpdate.userEntity.userName = emailWithoutDomainName;
            }

            req.users.Add(userInfoToUpdate);
            string strXML = DM2WebLib.XMLHelper.encode(req);
            string strConverted = string.Empty;
            AppMsg.UpdateUserPropertiesResponse response = null;
            var xmlHandler = new CVManaged.XMLHandlerManaged();
            if (xmlHandler.handleXMLReq_Service(1u, localeId, 506717576u, ref strXML, ref strConverted) == 0 && String.IsNullOrWhiteSpace(strConverted))
            {
                response = new AppMsg.UpdateUserPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(strXML, response);
                GlobalInitializer.getLogger().DebugLvl("utils::UpdateEmailOrUsernameForTheGivenUserId", 10, "Response from CreateUserRequest is [{0}] : ", strXML);
                if (response != null && response.response != null && response.response.Count > 0)
                {
                    errorString = response.response.First().errorString;
                    retErrorCode = Convert.ToInt32(response.response.First().errorCode);
                }
            }
            if (retErrorCode == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("utils::UpdateEmailOrUsernameForTheGivenUserId", 20, "updated successfuly");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(errorString))
                {
                    errorString = "unknown issue in user properties update. please check logs for more details";
                }
                GlobalInitializer.getLogger().DebugLvl("utils::UpdateEmailOrUsernameForTheGivenUserId", 1, "error in user properties update. error is [{0}]", errorString);
            }
            return retErrorCode;
        }

        /// <summary>
        /// Common method to submot a Job
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="createTaskReq"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static TMMsgMsg.CreateTaskResp SubmitJob(uint userId, TMMsgMsg.CreateTaskReq createTaskReq,
            string context)
        {
            // Encodes the task request, sends it through XMLHandler.HandleXMLReq as userId, and
            // decodes the reply that comes back in strInputXML. It either returns a non-null
            // CreateTaskResp or throws CustomException 9222. It throws for a positive handler
            // return code, a generic reply with a positive error code, or any reply that yields no
            // task response, including a generic reply with code 0. A data-contract CreateTaskResp
            // reply is converted to the message type.
            TMMsgMsg.CreateTaskResp createTaskResp = null;

            string strInputXML = XmlManagedMsg.XMLEncoder.encode(createTaskReq);
            string strOutputXML = "";
            int retCode = 0;

            LogUtil.LogXMLObject(context, "CreateTaskReq", createTaskReq, 0, (int)DM2ContentIndexingMsg.CV_LOG_LEVEL.LEVEL5);

            // Only positive return codes count as failure here; other codes fall through to
            // decoding the reply.
            if ((retCode = XMLHandler.HandleXMLReq(userId, 0u, 216380445u, ref strInputXML, ref strOutputXML)) > 0)
            {
                LogUtil.getLogger().DebugLvl(context, 1, string.Format("Failed to create task for with error {0}:[{1}]", retCode, strOutputXML));
                throw new DM2WebLib.CustomException(9222, strOutputXML);
            }

            // ReadXml gets no target object, and the result is type-tested against the reply types
            // below; a blank reply gives null and ends in the null-response exception.
            object objReturn = string.IsNullOrWhiteSpace(strInputXML)? null : XmlManagedMsg.XMLDecoder.ReadXml(strInputXML, null);

            if (objReturn is TMMsgMsg.GenericResp)
            {
                TMMsgMsg.GenericResp resp = ((TMMsgMsg.GenericResp)objReturn);
                if (resp.errorCode > 0)
                {
                    throw new DM2WebLib.CustomException(9222, resp.errorMessage);
                }
            }
            else if (objReturn is TMMsgMsg.CreateTaskResp)
            {
                createTaskResp = (TMMsgMsg.CreateTaskResp)objReturn;
            }
            else if (objReturn is TMMsgDataContract.CreateTaskResp)
            {
                object objRet = global::com.pelvevel.biz.common.GenericConverter.Convert(objReturn, typeof(TMMsgDataContract.CreateTaskResp), typeof(TMMsgMsg.CreateTaskResp));
                if (objRet != null && objRet is TMMsgMsg.CreateTaskResp)
                {
                    createTaskResp = (TMMsgMsg.CreateTaskResp)objRet;
                }
            }

            if (createTaskResp == null)
            {
                throw new DM2WebLib.CustomException(9222, "Null createtask response returned from JM");
            }

            LogUtil.LogXMLObject(context, "CreateTaskReq", createTaskResp, 0, (int)DM2ContentIndexingMsg.CV_LOG_LEVEL.LEVEL5);
            return createTaskResp;
        }
    }
}
