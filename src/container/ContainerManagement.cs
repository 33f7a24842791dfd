/*
 * Handles container requests: creating, updating, listing and deleting containers, and adding,
 * deleting, patching and fetching their items. It checks the caller's access and then hands the
 * real work to an IContainerOperation that ContainerFactory returns for the request's entity type.
 * Create and update replies come back either as a ContainerOperationResp or as a
 * CVGuiDataContract.GenericResp, whose numeric code getErrorCodeForContainerOperation remaps into
 * a one-error response. Returned containers get a display name built from the owner's user name
 * and the container name, and listings are sorted with global containers first.
 * PerformContainerItemOperation stores its EventOperation in a field that AddItems passes to the
 * container, so that state is shared by all calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDataContract;
using com.pelvevel.biz.container;
using com.pelvevel.biz.container.core;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.search;
using com.pelvevel.biz.container.factory;
using com.pelvevel.biz.converter;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.report;
using CVSearchReq = DM2ContentIndexingDataContract.CVSearchReq;
using CVSearchResp = DM2ContentIndexingDataContract.CVSearchResp;
using DM2EntityType = DM2ContentIndexingDataContract.DM2EntityType;
using GenericResp = DM2ContentIndexingDataContract.GenericResp;
using GetContainersResp = DM2ContentIndexingDataContract.GetContainersResp;
using SiteMode = DM2ContentIndexingDataContract.SiteMode;

namespace com.pelvevel.biz.container
{
    /// <summary>
    /// Each instance holds state: the two log flags are fixed when it is built, and eventOperation
    /// and CurrentSiteMode are set by callers and read by AddItems. An instance used by several
    /// requests at once shares that state between them.
    /// </summary>
    public class ContainerManagement
    {
        /// <summary>
        /// Read from the logger once, when the instance is built. Request and response dumps in
        /// getContainers and deleteContainers appear only if the level was at least 5 at that
        /// moment, and a later change of level is not seen.
        /// </summary>
        protected bool VERBOSE = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().GetLogLevel() >= 5;
        /// <summary>
        /// Same one-time read with a threshold of 10. It guards the full request and response dumps
        /// in performContainerOperation, PerformContainerItemOperation and both GetItems overloads,
        /// although those dumps are then written at level 5 or 10.
        /// </summary>
        protected bool LOG_LEVEL10 = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().GetLogLevel() >= 10;

        /// <summary>
        /// Set by PerformContainerItemOperation before it dispatches and copied onto the container
        /// by AddItems, so it holds the value from the latest item call made on this instance.
        /// </summary>
        protected EventOperation eventOperation;

        /// <summary>
        /// Entry point for create and update. On ADD for review sets it first binds a Solr cloud
        /// id, then runs createContainer or UpdateContainer and fills in the display name. A null
        /// request gets error 4505, any other operation type gets 4506, and an exception becomes
        /// error 1003 carrying the exception message.
        /// </summary>
        public ContainerOperationResp performContainerOperation(ContainerOperationReq containerOpReq)
        {
            String funcName = "ContainerManagement:performContainerOperation";
            ContainerOperationResp response = new ContainerOperationResp();
            // Starts with an empty error list so the validation steps can append to it and the ADD
            // path can test Count == 0 before doing any work.
            response.errList = new List<DM2ContentIndexingDataContract.Error>();

            if (LOG_LEVEL10)
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Received Request: [{0}]", utils.EncodeWrapper(containerOpReq));
            }
            
            try
            {
                //validations
                if (containerOpReq == null)
                {
                    // A null request gets only this error; no branch below runs, and the final
                    // dump logs the null request itself.
                    response.errList.Add(utils.AddError(4505, "container operation reequest is empty.", funcName));
                }
                else if (containerOpReq.operationType == OperationType.ADD)
                {
                    // Only review sets are bound to a cloud, and only while the index store is
                    // enabled. Other container types, or a disabled store, leave container.cloudId
                    // as the caller sent it.
                    if (ReviewSetIndexStore.IsEnabled && containerOpReq.container.containerType == DM2EntityType.REVIEWSET)
                    {
                        // When no cloud id is known yet, the code tries to enable the core.
                        // Because && short-circuits, EnableCore is not called once CloudId is
                        // already non-zero.
                        if (ReviewSetIndexStore.CloudId == 0 && !ReviewSetIndexStore.EnableCore(0, containerOpReq.userGuid))
                        {
                            response.errList.Add(utils.AddError(4501, "Could not enable RSolr core", funcName));
                        }

                        // CloudId is read again after the enable attempt. If it is still zero, a
                        // second 4501 error is added, so a failed enable that leaves it at zero
                        // produces two entries; either entry stops the create below.
                        if (ReviewSetIndexStore.CloudId == 0)
                        {
                            response.errList.Add(utils.AddError(4501, "No valid RSolr cloud present", funcName));
                        }
                        else
                        {
                            // Writes the store's cloud id onto the request's container, so the
                            // create call receives it as part of containerOpReq.
                            containerOpReq.container.cloudId = ReviewSetIndexStore.CloudId;
                            GlobalInitializer.getLogger().DebugLvl(funcName, 5, "CloudId [{0}] assigned to reviewset [{1}]", containerOpReq.container.cloudId, containerOpReq.container.containerId);
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcName, 5, "RSolr not enabled. Assigning invalid cloudId to reviewset [{0}]", containerOpReq.container.containerId);
                    }

                    // The create runs only when the cloud step added no error; otherwise the
                    // response holding the 4501 entries is returned as it is.
                    if (response.errList.Count == 0)
                    {
                        // createContainer returns null for an empty userGuid, a NONE site mode, an
                        // unexpected reply type or an exception. getContainerFullName passes null
                        // through, so this path can return null to the caller rather than an error
                        // list.
                        response = getContainerFullName(createContainer(containerOpReq), containerOpReq.fromSite);
                    }

                }
             
                else if (containerOpReq.operationType == OperationType.UPDATE)
                {
                    // UpdateContainer returns an object on every path. The naming step therefore
                    // receives either a container to name or a response without one, which it logs
                    // and returns unchanged.
                    response = getContainerFullName(UpdateContainer(containerOpReq), containerOpReq.fromSite);
                }
                else
                {
                    response.errList.Add(utils.AddError(4506,
                        "container operation specified is not supported.",
                        funcName));
                }
                
            }
            catch (Exception ex)
            {
                // Errors added before the throw stay in the list, and the exception message is
                // appended after them with code 1003.
                response.errList.Add(utils.AddError(1003, ex.Message, funcName));
                GlobalInitializer.getLogger().logException(funcName, ex);
            }

            if (LOG_LEVEL10)
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Response Returned : [{0}]", utils.EncodeWrapper(response));
            }
            
            return response;


        }

 

        /// <summary>
        /// Checks the user GUID and site mode, enforces the per-user review-set limit, then calls
        /// the operation's create. It returns null, not an error response, when either check fails,
        /// when the reply type is unexpected or when anything throws, so callers must handle null.
        /// </summary>
        private ContainerOperationResp createContainer(ContainerOperationReq containerCreationReq)
        {
            ContainerOperationResp resp = null;
            String funcName = "ContainerManagement.createContainer";
            try
            {
                DM2WebLib.EvDebugDM2Wrapper debug = GlobalInitializer.getLogger();
                IContainerOperation op = ContainerFactory.getContainer(containerCreationReq .entityType);

                if (string.IsNullOrEmpty(containerCreationReq.userGuid))
                {
                    debug.DebugLvl(funcName, 1, "Empty user guid supplied for create container request.");
                    return resp;
                }
            
                if (containerCreationReq.fromSite == SiteMode.NONE)
                {
                    debug.DebugLvl(funcName, 1, "Invalid site mode provided for create container request: None");
                    return resp;
                }


                // Starts as true, but each branch below assigns it: only review sets are limited,
                // and every other entity type gets false.
                bool reachedLimit = true;
                if (containerCreationReq.entityType == DM2EntityType.REVIEWSET) 
                {
                    // The number of review sets this user already has; it is the left side of the
                    // limit test.
                    int totalCount = op.GetCount((int)containerCreationReq.entityType, containerCreationReq.userGuid);


                    // The maximum review-set count, read from the user's preferences for the
                    // request's site. int.Parse throws on a null or non-numeric value, and the
                    // catch turns that into a null result, so a missing preference blocks
                    // creation.
                    string reviewSetCountFromUsrPref = new UserPreferences().getPreference(containerCreationReq.userGuid, containerCreationReq.fromSite.ToString(), DM2WebDB.EDMUserPreference.MaxNoOfReviewset.ToString());
                    // The limit is reached when the existing count is at or above the maximum.
                    // With a preference of "5", a user who owns 5 review sets gets error 4507,
                    // while a user who owns 4 may create a fifth.
                    reachedLimit = totalCount >= int.Parse(reviewSetCountFromUsrPref);
                }
                else
                {
                    reachedLimit = false;
                }

                if (reachedLimit == true)
                {
                    resp = getErrorResponse(4507, "Limit defined has been reached for this user to create a container.");
                    return resp;
                }
                object response = op.create(containerCreationReq);
                // Backend replies come in two shapes. A CVGuiDataContract.GenericResp carries only
                // a code and a message and is turned into a ContainerOperationResp with one error;
                // a code of 0 maps to 0 and still yields a single entry with errorCode 0.
                if (response != null &&  response is CVGuiDataContract.GenericResp)
                {
                    CVGuiDataContract.GenericResp responseFromCDM = (CVGuiDataContract.GenericResp)response;
                    // Rewrites the backend's raw code into this layer's range, so 7 becomes 4508
                    // and -1 becomes 4509. The mapped value is also written back into the backend
                    // object.
                    responseFromCDM.errorCode = getErrorCodeForContainerOperation(responseFromCDM.errorCode);

                    resp = getErrorResponse(responseFromCDM.errorCode, responseFromCDM.errorMessage);


                }
                else if (response is ContainerOperationResp)
                {
                    // A full ContainerOperationResp is passed through unchanged, including any
                    // container it carries for the naming step.
                    resp = (ContainerOperationResp)response;
                }
                else
                {
                    debug.DebugLvl(funcName, 1, "Got unexpected response: Type is neither GenericResp nor ContainerOperationResp");
                }
                
                
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
            }

            return resp;
        }

        /// <summary>
        /// Builds a ContainerOperationResp with a new list holding exactly one error. Its container
        /// stays unset, so the single-container naming step logs it and returns it untouched.
        /// </summary>
        private ContainerOperationResp getErrorResponse(int errCode, String message)
        {
            DM2ContentIndexingDataContract.Error err = new DM2ContentIndexingDataContract.Error();
            err.errorCode = errCode;
            err.errLogMessage = message;

            ContainerOperationResp resp = new ContainerOperationResp();
            resp.errList = new List<DM2ContentIndexingDataContract.Error>();
            resp.errList.Add(err);

            return resp;
        }
        /// <summary>
        /// Lists the containers of one entity type. It optionally refreshes the caller's stored
        /// credential, retrieves through the factory, then fills in display names and sorts. It
        /// returns null for a null request, for EVENT or EXPORTSET, for a null retrieve result or
        /// on exception, and an empty response when the result has another type.
        /// </summary>
        public GetContainersResp getContainers(GetContainersReq getContainersRequest)
        {
            object resp = null;
            try
            {
                if (getContainersRequest == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 1, "Input ContainerReq object is null");
                    return null;
                }
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 5, "Request : [{0}]", utils.EncodeWrapper(getContainersRequest));
                }
                // The credential refresh is a side step driven by configuration. Its success or
                // failure is only logged and never changes the listing result.
                if (DM2WebLib.dmConf.isRefreshUserCredential())
                {
                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 4, "Update userCredential flag is enabled");
                    if (!string.IsNullOrEmpty(getContainersRequest.userGuid))
                    {
                        int userId = 0;
                        String userGuid = getContainersRequest.userGuid;
                        String userName = string.Empty;

                        // GetUserInfo fills userId and userName by reference from the GUID. The
                        // refresh runs only when that lookup succeeds and yields a positive id.
                        if(DM2WebDB.dmSecurity.GetUserInfo(ref userId,ref userGuid, ref userName) && userId > 0)
                        {
                            if (new DM2WebDB.dmSecurity().updateUserCredential(userId, true))
                                GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 3, "Updated userCredential for userId : [{0}]", userId);
                            else
                                GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 2, "Failed to Update userCredential for userId : [{0}]", userId);
                        }
                        else
                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 2, "Couldnt get user info for userGuid: [{0}]", userGuid);
                    }
                    else
                        GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 2, "userCredential will not be updated due to insufficient data");
                }
                // EVENT and EXPORTSET are not retrieved here, so resp stays null and the method
                // logs and returns null for them.
                if ((getContainersRequest.entityType != DM2ContentIndexingDataContract.DM2EntityType.EVENT) && (getContainersRequest.entityType != DM2ContentIndexingDataContract.DM2EntityType.EXPORTSET))
                {
                    IContainerOperation container = ContainerFactory.getContainer(getContainersRequest.entityType);
                    if (container == null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 1, "Container object could not be get for the entity type : [{0}]", getContainersRequest.entityType);
                    }
                    else
                    {
                        resp = container.retrieve(getContainersRequest);
                    }
                }
                if (resp != null)
                {
                    if (resp is GetContainersResp)
                    {
                        // Names are filled in before sorting because the sort's second key is
                        // containerFullName.
                        DM2ContentIndexingDataContract.GetContainersResp retVal = SortContainers(getContainerFullName(resp as DM2ContentIndexingDataContract.GetContainersResp, getContainersRequest.site, getContainersRequest.entityType));
                        if (LOG_LEVEL10)
                        {
                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 5, "Response Returned : [{0}]", utils.EncodeWrapper(retVal));
                        }
                        return retVal;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 3, "Response object returned is not of proper");
                        // Any non-null result of another type is answered with an empty response
                        // rather than null, which lets callers tell it apart from the null cases.
                        return new DM2ContentIndexingDataContract.GetContainersResp();
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement:getContainers()", 1, "Container response is null. For the input : [{0}]", utils.EncodeWrapper(getContainersRequest));
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("ContainerManagement:getContainers()", ex);
            }
            return null;
        }

        /// <summary>
        /// Orders global containers before all others, then by full name within each group.
        /// </summary>
        private GetContainersResp SortContainers(GetContainersResp resp) {

            try {
                // Null or empty lists are returned unchanged.
                if (resp == null || (resp.containers == null || resp.containers.Count == 0))
                {
                    return resp;
                }
                // OrderBy is stable and compares names with the default string comparer. The new
                // list is built completely before it is assigned, so if a comparison throws,
                // resp.containers keeps its old order. Example: [user1@dom\B (user), Shared
                // (GLOBAL), user1@dom\A (user)] becomes [Shared, user1@dom\A, user1@dom\B].
                resp.containers = resp.containers.OrderBy(c => GetGroupingValue(c.containerOwnerType)).ThenBy(c => c.containerFullName).Select(c=>c).ToList();
            } catch (Exception ex) {
                GlobalInitializer.getLogger().logException("ContainerManagement::getContainerFullName()", ex);
            }
            
        return resp;
        }

        /// <summary>
        /// Sort key for the owner type: 1 for GLOBAL and 2 for every other value, so global
        /// containers sort first.
        /// </summary>
        private int GetGroupingValue(DM2OwnerType type) {
            int val = 2;
            if (type == DM2OwnerType.GLOBAL)
            {
                val = 1;
            }
            return val;
        }
        /// <summary>
        /// Sets containerFullName on each container in a listing to "owner\name" when the container
        /// is non-global and its owner can be resolved, otherwise to the plain name. The name part
        /// comes from GetContainerName, so review sets on the CS site may be renamed.
        /// </summary>
        private GetContainersResp getContainerFullName(GetContainersResp resp, SiteMode mode, DM2EntityType entityType)
        {

            try
            {
                // Null or empty listings are returned as they are, without any lookups.
                if (resp == null || (resp.containers == null || resp.containers.Count == 0))
                {
                    return resp;
                }
                // A per-call cache from GUID to user name, so a listing with many containers from
                // one owner queries the user table once for that owner. A failed lookup is cached
                // as an empty string and is not repeated.
                Dictionary<string,string> cachedName = new Dictionary< string, string >();

                for (int i=0;i<resp.containers.Count;i++) {
                   var container = resp.containers[i];
                    var cName = GetContainerName(container.containerName, mode, entityType);
                                        
                    // Global containers and containers without ownerInfo skip owner resolution and
                    // fall through to the plain-name fallback below.
                    if (!(container.containerOwnerType == DM2OwnerType.GLOBAL) && container.ownerInfo != null) {
                    var userName = "";
                    var userguid = "";
                    // Owner names are tried in this order: alias name, then the name looked up by
                    // owner GUID, then ownerInfo.userName. The alias path never touches the cache.
                    if (!string.IsNullOrWhiteSpace(container.ownerInfo.aliasName)) {
                        userName = container.ownerInfo.aliasName;
                    } else if (!string.IsNullOrWhiteSpace(container.ownerInfo.userGuid)) {
                        userguid = container.ownerInfo.userGuid;
                        if (cachedName.ContainsKey(userguid)) {
                            userName = cachedName[userguid];
                        } else {                            
                            // A null from the lookup is stored as an empty string, so the fallback
                            // to ownerInfo.userName below still applies.
                            userName = DM2WebDB.dmSecurity.getUserName(userguid) ?? string.Empty;
                            cachedName.Add(userguid, userName);
                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement::getContainerFullName()", 10, "Addding userguid [{0}] with name [{1}] to map",userguid,userName);
                        }
                    }
                    // The last fallback, used when the alias is blank and the GUID is blank or
                    // resolves to a blank name.
                    if(string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(container.ownerInfo.userName)) {
                        userName = container.ownerInfo.userName;
                    }

                    if (!string.IsNullOrWhiteSpace(userName)) {
                        if (userName.Contains('\\'))
                        {
                            var arr = userName.Split('\\');
                            if (arr.Count() > 1)
                            {
                                userName = String.Format("{0}@{1}", arr[1], arr[0]);
                            }
                        }
                        // Replaces any full name the retrieve step may already have set.
                        resp.containers[i].containerFullName = String.Format("{0}\\{1}", userName, cName);
                    }
                }
                // Runs for every container, whether it has an owner or not. A blank full name
                // falls back to the converted container name, while a non-blank name already
                // present, such as one on a global container, is kept.
                if (string.IsNullOrWhiteSpace(resp.containers[i].containerFullName)) {
                    resp.containers[i].containerFullName = cName;
                }
            }
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Containers before the failing one keep their new
                // names, later ones keep what retrieve returned, and the partly updated response
                // is still returned.
                GlobalInitializer.getLogger().logException("ContainerManagement::getContainerFullName()", ex);
            }
            return resp;
        }

        /// <summary>
        /// Renames the default review set to "My DocumentSet" on the CS site; every other
        /// combination returns the name unchanged. The match ignores case, so "my reviewset" is
        /// renamed too.
        /// </summary>
        private string GetContainerName(string containerName, SiteMode mode, DM2EntityType entityType) {
            string returnValue = containerName;
            if (mode == SiteMode.CS && entityType == DM2EntityType.REVIEWSET && containerName.Equals("My ReviewSet",StringComparison.OrdinalIgnoreCase)) {
                returnValue = "My DocumentSet";
            }
            return returnValue;
        }

        /// <summary>
        /// The single-container counterpart of the listing version, used after create and update.
        /// It resolves the owner name from the owner GUID only, with no alias or cache, and applies
        /// the same user@domain rewrite.
        /// </summary>
        private ContainerOperationResp getContainerFullName(ContainerOperationResp resp,SiteMode mode)
        {

            try
            {
                // Responses without a container, such as those built by getErrorResponse, are
                // logged and returned unchanged.
                if (resp == null || resp.container == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement::getContainerFullName()", 2, "The containerOperationResp object is null");
                    return resp;
                }
                var cName = GetContainerName(resp.container.containerName, mode, resp.container.containerType);
                GlobalInitializer.getLogger().DebugLvl("ContainerManagement::getContainerFullName()", 5, "Container OwnerType : [{0}]", resp.container.containerOwnerType.ToString());
                // Global containers, and containers with no owner GUID, get the plain converted
                // name, replacing any full name already there.
                if(resp.container.containerOwnerType == DM2OwnerType.GLOBAL || resp.container.ownerInfo == null || String.IsNullOrEmpty(resp.container.ownerInfo.userGuid))
                {
                    resp.container.containerFullName = cName;
                
               }
               else
               {
                    int userId = 0;
                    string userName = string.Empty;
                    string userGuid = resp.container.ownerInfo.userGuid;

                    // The GUID is passed by reference and the lookup fills userName. A failed
                    // lookup or a non-positive id leaves userName empty and goes to the fallback
                    // below.
                    if(DM2WebDB.dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId>0)
                    {
                        
                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement::getContainerFullName()", 5, "UserName is [{0}]",string.IsNullOrEmpty(userName)?"":userName);
                        if (!string.IsNullOrEmpty(userName))
                        {
                            if (userName.Contains('\\'))
                            {
                                String[] arr = userName.Split('\\');
                                if (arr.Count() > 1) {
                                    userName = String.Format("{0}@{1}",arr[1],arr[0]);
                                }
                            }

                            resp.container.containerFullName = String.Format("{0}\\{1}", userName, cName);
                        }
                            
                        
                    }
                    // Only a blank full name is replaced here, so if the lookup failed and the
                    // backend already supplied a full name, that value stays.
                    if (String.IsNullOrEmpty(resp.container.containerFullName))
                    {
                        resp.container.containerFullName = cName;
                    }
                    
                }
                
            GlobalInitializer.getLogger().DebugLvl("ContainerManagement::getContainerFullName()", 5, "ContainerFullName is : [{0}]", resp.container.containerFullName);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("ContainerManagement::getContainerFullName()", ex);
            }
            return resp;

        }

        /// <summary>
        /// Deletes containers
        /// </summary>
        /// <param name="deletionRequest">ContainerDeleteRequest - holds the entity type, user info and the containers to delete</param>
        
        public GenericResp deleteContainers(ContainerDeleteRequest deletionRequest)
        {
            // Screening errors go into the local errList while the backend reply lands in resp.
            // The two are merged at the end, so one reply can carry backend errors and
            // per-container refusals together.
            GenericResp resp = new GenericResp();
            List<DM2ContentIndexingDataContract.Error> errList = new List<DM2ContentIndexingDataContract.Error>();
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 3, "Request received..");
            try
            {
                if (VERBOSE)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "Request : [{0}]", utils.EncodeWrapper(deletionRequest));
                }


                // EVENT (view set) deletions are not carried out. deletedReportCount stays 0 in
                // this branch, so it adds a 4502 error whatever the request holds.
                if (deletionRequest != null && deletionRequest.entityType == DM2EntityType.EVENT)
                {
                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "ViewSet entity type");
                    try
                    {
                        int deletedReportCount = 0;
                        if (deletionRequest == null || deletionRequest.containers == null || deletionRequest.containers.Count <= 0 || String.IsNullOrEmpty(deletionRequest.containers[0].containerGuid))
                        {
                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "Insufficient data to be Delete the contianer ");
                        }
                        if (deletedReportCount == 0) errList.Add(utils.AddError(4502, "ViewSet cant be deleted...", "ContainerManagement.deleteContainers()"));
                    }
                    catch (Exception ex)
                    {
                        errList.Add(utils.AddError(1003, ex.Message, "ContainerManagement.deleteContainers()"));
                        GlobalInitializer.getLogger().logException("ContainerManagement.deleteContainers()", ex);
                    }
                }
                else
                {
                    // For every other type, each container is screened first, and only the ones
                    // that pass are sent to the backend.
                    IContainerOperation container = ContainerFactory.getContainer(deletionRequest.entityType);
                    IContainerOperation reviewsetContainer = ContainerFactory.getContainer(deletionRequest.entityType);
                    List<DM2ContentIndexingDataContract.Container> containersToBeDeleted = new List<DM2ContentIndexingDataContract.Container>();
                    foreach (var con in deletionRequest.containers)
                    {
                        // A container is refused with 4002 when the user lacks DELETE access, or
                        // with 4005 when it is one of the default "My" containers. Each refused
                        // container adds its own error and is left out, while the others still go
                        // ahead.
                        if (!container.checkContainerAcces(deletionRequest.userInfo.userGuid, con.containerId, (int)deletionRequest.entityType, DM2WebDB.dmContainer.Container_Access.DELETE))
                        {
                            if (errList == null) errList = new List<DM2ContentIndexingDataContract.Error>();
                            errList.Add(utils.AddError(4002, "User does not have Delete access to the " + con.containerName + " container.", "ContainerManagement:deleteContainers"));
                        }                    
                        else if (isMyContainerCategory(con.containerName))
                        {
                            if (errList == null) errList = new List<DM2ContentIndexingDataContract.Error>();
                            errList.Add(utils.AddError(4005, "User not allowed to Delete access to the " + con.containerName + " container.", "ContainerManagement:deleteContainers"));
                        }
                        else
                        {
                            containersToBeDeleted.Add(con);
                        }
                    }
                    
                    if (containersToBeDeleted.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "delete contianer count :[{0}]", containersToBeDeleted.Count);
                        // The request's container list is replaced by the containers that passed,
                        // so the caller's request object is changed, and the datasource loop later
                        // sees only allowed containers.
                        deletionRequest.containers = containersToBeDeleted;
                        // EXPORTSET requests go no further: nothing is deleted and the reply holds
                        // only the screening errors.
                        if (deletionRequest.entityType != DM2EntityType.EXPORTSET)
                        {
                            if (deletionRequest.entityType == DM2EntityType.VIEW)
                            {
                                // Views are deleted in a single call, and the backend reply
                                // becomes resp directly; views have no item or datasource step.
                                resp = (GenericResp)container.delete(deletionRequest);
                            }
                            else
                            {
                                // For other types the container's items are deleted first. If that
                                // step reports any error, the container itself is left in place
                                // and those errors are returned.
                                resp = reviewsetContainer.DeleteContainerItems(deletionRequest);
                                if (resp != null && resp.errList != null && resp.errList.Count > 0)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 1, "DeleteContainerItems returned error.\n\t Container delete operation will not be performed");
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "No error while deleting items in the container.");
                                    // Container deletion runs only after the items were removed
                                    // without error. The reply is expected to be a
                                    // CVGuiDataContract.GenericResp; a non-zero code, or any other
                                    // reply type, is recorded as 4502.
                                    object generalResp = container.delete(deletionRequest);
                                    if (generalResp != null && generalResp is CVGuiDataContract.GenericResp)
                                    {
                                        CVGuiDataContract.GenericResp containerDeletionResp = (CVGuiDataContract.GenericResp)generalResp;
                                        if (VERBOSE)
                                        {
                                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "delete opertion response : [{0}]", utils.EncodeWrapper(containerDeletionResp));
                                        }
                                        if (containerDeletionResp.errorCode != 0)
                                        {
                                            errList.Add(utils.AddError(4502, containerDeletionResp.errorMessage, "ContainerManagement.deleteContainers()"));
                                        }
                                        else
                                        {
                                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "No error returned from delete container..");
                                        }
                                    }
                                    else
                                    {
                                        errList.Add(utils.AddError(4502, "Cast cant be performed...", "ContainerManagement.deleteContainers()"));
                                    }

                                    // Review sets also own a datasource, which is removed
                                    // afterwards. At this point errList also holds the screening
                                    // refusals, so one refused container in the request skips
                                    // datasource cleanup for every review set that was deleted.
                                    if (deletionRequest.entityType == DM2EntityType.REVIEWSET)
                                    {
                                        if (errList != null && errList.Count > 0)
                                        {
                                            GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 1, "Delete Container returned error.\n\t Datasource delete operation will not be performed");
                                        }
                                        else
                                        {
                                            // The owner's numeric id is looked up once and used
                                            // for every datasource delete.
                                            int userId = DM2WebDB.dmSecurity.getUserIdFromUserGuid(deletionRequest.userInfo.userGuid);
                                            int dsId = 0;
                                            foreach (var dsr in deletionRequest.containers)
                                            {
                                                dsId = dsr.dataSourceId;

                                                // Containers without a positive dataSourceId are
                                                // skipped. Each failed datasource delete adds a 4519
                                                // error, and the loop continues with the next
                                                // container.
                                                if (dsId > 0)
                                                {
                                                    DatasourceHandler dh = new DatasourceHandler();
                                                    DM2ContentIndexingMsg.Error err = dh.DeleteDatasource(userId, dsId, 0, true);
                                                    if (err.errorCode != 0)
                                                    {
                                                        errList.Add(utils.AddError(4519, err.errLogMessage, "ContainerManagement.deleteContainers()"));
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }else
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "delete contianer count is 0 or null");
                    }
                }
                
            }
            catch (Exception ex)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("ContainerManagement.deleteContainers()", ex);
            }
            
            // resp is null here when a backend call returned null; a new reply gives the merged
            // errors somewhere to go.
            if (resp == null) resp = new GenericResp();
            if (errList != null && errList.Count > 0)
            {
                // If the backend reply has no errors, the local list replaces its list; otherwise
                // the local errors are appended after the backend's.
                if ((resp.errList == null) || (resp.errList.Count == 0))
                {
                    resp.errList = errList;
                }
                else
                {
                    foreach (var er in errList)
                    {
                        resp.errList.Add(er);
                    }
                }
            }

            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 5, "Response : [{0}]", utils.EncodeWrapper(resp));
            }
            GlobalInitializer.getLogger().DebugLvl("ContainerManagement.deleteContainers()", 3, "Response Sent..");
            return resp;

        }


        /// <summary>
        /// Updates a container after an EDIT access check, which is skipped when the stored owner
        /// type is GLOBAL. Every path returns a non-null response: 4003 for denied access, a mapped
        /// code, the backend's ContainerOperationResp, 1002 for an unexpected reply type, or 1003
        /// on exception.
        /// </summary>
        private ContainerOperationResp UpdateContainer(ContainerOperationReq updateRequest)
        {
            ContainerOperationResp response = new ContainerOperationResp();
            String funcName = "ContainerManagement:UpdateContainer";

            try
            {
                IContainerOperation container = ContainerFactory.getContainer(updateRequest.entityType);
                // The owner type comes from storage, so a GLOBAL value in the request does not
                // decide whether the check runs. A container with no stored record gets null,
                // which is not GLOBAL, so it is still checked.
                if (StoredOwnerType(updateRequest.container) != DM2OwnerType.GLOBAL && !container.checkContainerAcces(updateRequest.userGuid, updateRequest.container.containerId, (int)updateRequest.entityType, DM2WebDB.dmContainer.Container_Access.EDIT))
                {
                    if (response.errList == null) { response.errList = new List<DM2ContentIndexingDataContract.Error>();}
                    response.errList.Add(utils.AddError(4003, "User does not have edit access to the " + updateRequest.container.containerName + " container.", "ContainerManagement:updateContainers"));
                }
                else
                {
                    object resp = container.update(updateRequest);
                    
                    if (resp != null && resp is CVGuiDataContract.GenericResp)
                    {
                        CVGuiDataContract.GenericResp containerDeletionResp = (CVGuiDataContract.GenericResp)resp;
                        // Same code mapping as create: 0 stays 0, 1 or -1 become 4509, 7 becomes
                        // 4508, and any other value becomes 4501.
                        containerDeletionResp.errorCode = getErrorCodeForContainerOperation(containerDeletionResp.errorCode);

                        response = getErrorResponse(containerDeletionResp.errorCode, containerDeletionResp.errorMessage);
                    }else if (resp != null && resp is ContainerOperationResp)
                    {
                        response = resp as ContainerOperationResp;
                    }
                    else
                    {
                        string msg = "Got unexpected response: Type is neither GenericResp nor ContainerOperationResp";
                        GlobalInitializer.getLogger().DebugLvl(funcName, 1, msg);
                        response = getErrorResponse(1002, msg);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);

                response = getErrorResponse(1003, ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Site mode set by the caller and copied onto the container in AddItems before items are
        /// added; none of the other operations here read it.
        /// </summary>
        public SiteMode CurrentSiteMode
        {
            get;
            set;
        }
        
        /// <summary>
        /// Dispatches an item operation by its type after saving evntOperation on the instance.
        /// Types other than ADDITEM, DELETEITEM and PATCH return an empty GenericResp with no
        /// errors, and exceptions from the handlers become a 1003 error whose text includes the
        /// exception message.
        /// </summary>
        public GenericResp PerformContainerItemOperation(ContainerItemOpearationReq req, EventOperation evntOperation, bool addToIndex = false)
        {
            String funcName = "ContainerManagement:PerformContainerItemOperation";
            GenericResp resp = new GenericResp();
            GlobalInitializer.getLogger().DebugLvl(funcName, 3, "Request Received");
            DateTime startTime = DateTime.Now;
            try
            {
                if (req != null)
                {
                    if (LOG_LEVEL10)
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Request : [{0}]", utils.EncodeWrapper(req));
                        // This logs the event operation left by the previous call, because the
                        // field is only assigned on the next line.
                        GlobalInitializer.getLogger().DebugLvl(funcName, 5, "EventOperation Request : [{0}]", utils.EncodeWrapper(this.eventOperation));
                    }
                    // Must be stored before AddItems runs, because AddItems reads this field
                    // rather than taking the value as an argument.
                    this.eventOperation = evntOperation;
                    if (req.operationType == ContainerItemOpType.ADDITEM)
                    {
                        // addToIndex defaults to false, which makes keepVector true and routes the
                        // call to the metadata-only add; passing true selects the full AddITems
                        // path.
                        bool keepVector = !addToIndex;
                        resp = AddItems(req, keepVector);
                    }
                    else if (req.operationType == ContainerItemOpType.DELETEITEM)
                    {
                        resp = DeleteItems(req);
                    }
                    else if (req.operationType == ContainerItemOpType.PATCH)
                    {
                        resp = UpdateItem(req);
                    }


                }
                else
                {
                    resp = new GenericResp();
                    resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                    resp.errList.Add(utils.AddError(4505, "input request object is null", funcName));

                }


            }
            catch (Exception ex)
            {
                // Makes sure there is a response with a list before the exception error is
                // appended.
                if (resp == null) resp = new GenericResp();
                if (resp.errList == null)
                {
                    resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                resp.errList.Add(utils.AddError(1003, String.Format("Excetpion : {0}", ex.Message), funcName));
                GlobalInitializer.getLogger().logException(funcName, ex);
            }
            if (LOG_LEVEL10)
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Response : [{0}]", utils.EncodeWrapper(resp));
            }
            // The measured time covers the whole dispatch, including access checks and logging.
            DateTime endTime = DateTime.Now;
            GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Time taken by PerformContainerItemOperation : [{0}]ms", (endTime - startTime).TotalMilliseconds);
            GlobalInitializer.getLogger().DebugLvl(funcName, 3, "Response Sent");
            return resp;
            
            
        }

        /// <summary>
        /// Adds items after an EDIT access check. The container first receives this instance's site
        /// mode and event operation, so both must be set before this call; metadataOnly chooses
        /// between AddItemsMetadataOnly and AddITems.
        /// </summary>
        private GenericResp AddItems(ContainerItemOpearationReq req,  bool metadataOnly)
        {
            GenericResp resp = new GenericResp();

            IContainerOperation container = ContainerFactory.getContainer(req.container.containerType);
            container.CurrentSiteMode = CurrentSiteMode;
            container.eventOperation = eventOperation;

            if (container.checkContainerAcces(req.userInfo.userGuid, req.container.containerId, (int)req.container.containerType, DM2WebDB.dmContainer.Container_Access.EDIT))
            {
                if (metadataOnly)
                {
                    resp = container.AddItemsMetadataOnly(req);
                }
                else
                {
                    resp = container.AddITems(req);
                }
            }
            else
            {
                resp = new GenericResp();
                resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                resp.errList.Add(utils.AddError(4003, "User does not have Edit access to the container", "ContainerManagement:AddItems"));
            }
                                   
            return resp;
        }

        /// <summary>
        /// Deletes items only with DELETE access and a non-empty containerGuid; a denied user gets
        /// 4002 and a missing GUID gets 4505. There is no stored-owner check here, so global
        /// containers also need DELETE access.
        /// </summary>
        private GenericResp DeleteItems(ContainerItemOpearationReq deleteItemsReq)
        {
            GenericResp resp = null;
            IContainerOperation container = ContainerFactory.getContainer(deleteItemsReq.container.containerType);
                        
            if (container.checkContainerAcces(deleteItemsReq.userInfo.userGuid ,deleteItemsReq.container.containerId, (int)deleteItemsReq.container.containerType,  DM2WebDB.dmContainer.Container_Access.DELETE))
            {
                if (deleteItemsReq.container != null && !string.IsNullOrEmpty(deleteItemsReq.container.containerGuid))
                {
                    resp = container.DeleteItems(deleteItemsReq);

                }
                else
                {
                    resp = new GenericResp();
                    resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                    resp.errList.Add(utils.AddError(4505, "Either container or contianerGUID is Empty.", "ContainerManagement:DeleteItems"));
                }
            }
            else
            {
                    resp = new GenericResp();
                    resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                    resp.errList.Add(utils.AddError(4002, "User does not have delete access to the container", "ContainerManagement:DeleteItems"));
            }
            return resp;
        }


        /// <summary>
        /// A search-style item fetch that always uses the review-set operation. There is no catch
        /// here, so exceptions propagate to the caller. Missing credentials or denied VIEW access
        /// produce a 4001 error.
        /// </summary>
        public CVSearchResp GetItems(CVSearchReq request)
        {
            string funcName = "ContainerManagement:GetItems(CVSearchReq)";

            if (LOG_LEVEL10)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(funcName, 10, "Request : [{0}]", utils.EncodeWrapper(request));
            }

            IContainerOperation container = ContainerFactory.getContainer(DM2EntityType.REVIEWSET);

            CVSearchResp response = null;

            if (request.userInformation == null || String.IsNullOrEmpty(request.userInformation.userGuid))
            {
                response = new CVSearchResp();
                response.errList = new List<DM2ContentIndexingDataContract.Error>();
                response.errList.Add(utils.AddError(4001, "No credentials found", "ContainerManagement:GetItems"));
                return response;
            }
            // ReviewSetSearchImpl extracts the review set id from the search request, and that id
            // is checked for VIEW access.
            if (container.checkContainerAcces(request.userInformation.userGuid, ReviewSetSearchImpl.GetReviewsetId(request),
                (int)DM2EntityType.REVIEWSET, DM2WebDB.dmContainer.Container_Access.VIEW))
            {
                
                // The TimerLog scope wraps only the backend call, so the logged time does not
                // include the access check.
                using (new TimerLog(GlobalInitializer.getLogger(),funcName,2, "GetItems() containerItem operation",true))
                {
                    response = container.GetItems(request);
                }

            }
            else
            {
                response = new CVSearchResp();
                response.errList = new List<DM2ContentIndexingDataContract.Error>();
                response.errList.Add(utils.AddError(4001, "User does not have view access to the container", funcName));
            }

            return response;
        }
        /// <summary>
        /// Fetches the items of a container. Containers stored as GLOBAL skip the VIEW check;
        /// ENTITY requests go to GetEntityItems and all others to GetItems. On exception the error
        /// list is replaced with a single 1003 entry, dropping any errors already there.
        /// </summary>
        public GetContainerItemResp GetItems(GetContainerItemReq containerReq)
        {            
            String funcName = "ContainerManagement:GetItems";
            GetContainerItemResp response = new GetContainerItemResp();
            DM2WebLib.EvDebugDM2Wrapper debug = GlobalInitializer.getLogger();
            
            try
            {
                if (LOG_LEVEL10)
                {
                    debug.DebugLvl(funcName, 10, "Request : [{0}]", utils.EncodeWrapper(containerReq));
                }


                DateTime startTime = DateTime.Now;

                // containerReq.containerOpReq.container must be non-null; otherwise this line
                // throws and the catch reports 1003.
                IContainerOperation container = ContainerFactory.getContainer(containerReq.containerOpReq.container.containerType);


                if (StoredOwnerType(containerReq.containerOpReq.container) == DM2OwnerType.GLOBAL || container.checkContainerAcces(containerReq.containerOpReq.userGuid, containerReq.containerOpReq.container.containerId, (int)containerReq.containerOpReq.container.containerType, DM2WebDB.dmContainer.Container_Access.VIEW))
                {

                    if (containerReq.operateOnEntityType == DM2ContentIndexingDataContract.DM2EntityType.ENTITY)
                    {
                        response = container.GetEntityItems(containerReq);
                    }
                    else
                    {
                        response = container.GetItems(containerReq);
                    }
                }
                else
                {
                    response.errList = new List<DM2ContentIndexingDataContract.Error>();
                    response.errList.Add(utils.AddError(4001, "User does not have view access to the container", "ContainerManagement:GetPagingItems"));
                    
                }
                DateTime endTime = DateTime.Now;
                if (LOG_LEVEL10)
                {
                    debug.DebugLvl(funcName, 10, "Response : [{0}]", utils.EncodeWrapper(response));
                }
                debug.DebugLvl(funcName, 2, "Time taken by PerformContainerItemOperation : [{0}]ms", (endTime - startTime).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                debug.logException(funcName, ex);
                // Whatever response object exists at this point has its errList overwritten, not
                // appended to.
                response.errList = new List<DM2ContentIndexingDataContract.Error>() { new DM2ContentIndexingDataContract.Error() { errorCode = 1003, errLogMessage = ex.Message } };

            }
            
            return response;
        }

        /// <summary>
        /// Patches an item with EDIT access; the check is skipped for containers stored as GLOBAL,
        /// and denied access yields 4003.
        /// </summary>
        private GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq)
        {
            GenericResp resp = null;

            IContainerOperation container = ContainerFactory.getContainer(updateItemReq.container.containerType);

            if (StoredOwnerType(updateItemReq.container) == DM2OwnerType.GLOBAL || container.checkContainerAcces(updateItemReq.userInfo.userGuid, updateItemReq.container.containerId, (int)updateItemReq.container.containerType, DM2WebDB.dmContainer.Container_Access.EDIT))
            {
                resp = container.UpdateItem(updateItemReq);
            }
            else
            {
                resp = new GenericResp();
                resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                resp.errList.Add(utils.AddError(4003, "User does not have Edit access to the container", "ContainerManagement:UpdateItem"));
            }           

            return resp;
        }

        /// <summary>The owner type the container is stored with, not the one the request claims; null when none is stored under its id or GUID.</summary>
        private static DM2OwnerType? StoredOwnerType(DM2ContentIndexingDataContract.Container container)
        {
            // Looks up the stored record by both id and GUID. Callers compare the result with
            // GLOBAL, and null never equals it, so an unknown container still goes through the
            // access check.
            return new DM2WebDB.dmContainer().GetContainer(container.containerId, container.containerGuid)?.containerOwnerType;
        }

        /// <summary>
        /// Sharing calls go straight to the factory's operation for the entity type, with no checks
        /// or catch here.
        /// </summary>
        public GetUserAndGroupListForSharingResp getSharedObjectsOnEntity(GetUserAndGroupListForSharingReq req)
        {            
            return ContainerFactory.getContainer(req.entityType).getSharedObjectsOnEntity(req);
        }
        public GenericResp setSharedObjectsOnEntity(UpdateShareCapabilitiesOperationReq req)
        {
            return ContainerFactory.getContainer(req.entityType).setSharedObjectsOnEntity(req);
        }
        public GetAllUserAndGroupListResp getUserAndGroupsForSharing(GetAllUserAndGroupListReq req,SiteMode mode)
        {
            return ContainerFactory.getContainer(req.entityType).getUserAndUserGroupsForSharing(req,mode);
        }

        /// <summary>
        /// Access check for any container: maps the contract access value to the storage value and
        /// asks utils.CheckForContainerAccess, passing the request's ccn and owner type.
        /// </summary>
        public bool CheckContainerAccess(GetContainerAccessReq request)
        {

            return global::com.pelvevel.biz.common.utils.CheckForContainerAccess(request.userInfo.userGuid, request.ccn, (int)request.containerType, ConvertContainerAccess(request.accessType), request.ownerType);
        }
        /// <summary>
        /// Maps each contract access value to the storage value of the same name. Any value not
        /// matched here maps to ALL_ACCESS.
        /// </summary>
        DM2WebDB.dmContainer.Container_Access ConvertContainerAccess(DM2ContentIndexingDataContract.Container_Access accessType)
        {

            if (accessType == DM2ContentIndexingDataContract.Container_Access.VIEW)
            {
                return DM2WebDB.dmContainer.Container_Access.VIEW;
            }
            else if (accessType == DM2ContentIndexingDataContract.Container_Access.DELETE)
            {
                return DM2WebDB.dmContainer.Container_Access.DELETE;

            }
            else if (accessType == DM2ContentIndexingDataContract.Container_Access.EDIT)
            {
                return DM2WebDB.dmContainer.Container_Access.EDIT;
            }
            else if (accessType == DM2ContentIndexingDataContract.Container_Access.SHARE)
            {
                return DM2WebDB.dmContainer.Container_Access.SHARE;
            }
            else if (accessType == DM2ContentIndexingDataContract.Container_Access.TAKE_OWNERSHIP)
            {
                return DM2WebDB.dmContainer.Container_Access.TAKE_OWNERSHIP;
            }
            else if (accessType == DM2ContentIndexingDataContract.Container_Access.NO_ACCESS)
            {
                return DM2WebDB.dmContainer.Container_Access.NO_ACCESS;
            }

        return  DM2WebDB.dmContainer.Container_Access.ALL_ACCESS;
        }
        /// <summary>
        /// Identifies the default per-user containers, which deleteContainers refuses with 4005.
        /// The match ignores case, and a null name returns false because Equals is called on the
        /// literal.
        /// </summary>
        private bool isMyContainerCategory(string name)
        {
            return ("My ReviewSet".Equals(name, StringComparison.OrdinalIgnoreCase)||"My ExportSet".Equals(name, StringComparison.OrdinalIgnoreCase)||"My QuerySet".Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Maps backend container codes into this layer's codes: 0 stays 0, -1 and 1 become 4509, 7
        /// becomes 4508, and anything else, such as 3, becomes 4501.
        /// </summary>
        private int getErrorCodeForContainerOperation(int errorCode)
        {
            int errCode = errorCode;
            if(errorCode == 0)
            {
                errCode = 0;
            }
            else if(errorCode == -1 ||errorCode == 1)
            {
                errCode = 4509;
            }else if (errorCode == 7)
            {
                errCode = 4508;
            }
            else
            {
                errCode = 4501;
            }
            return errCode;
        }
    }
}
