/*
 * Shared base for search criteria classes: it holds the search request and response, resolves the
 * caller's directory identity, and reports which filter groups a request can build. Derived
 * classes supply init and the search entry points, and the virtual query, browse and statistics
 * methods here return null or empty until they are overridden. Identity work goes through AD
 * authenticators. A service account binds to the user's domain, and when that domain names a
 * resource domain, a second bind maps the user into it. GetMailBoxUserInfo caches that outcome by
 * user GUID, while InitADAuthenticator keeps the authenticators in fields. The canBuild*
 * properties and ConsolidateGalaxySecurityGroup read searchRequest, so it has to be set first, and
 * the authenticator helpers write errors into searchResponse before throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DM2ContentIndexingMsg;
using static com.pelvevel.biz.search.SearchUtils;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using pelvevel.utils;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebDB;
using DM2WebLib.Security;
using System.Collections;
using CVStream = Pelvevel.InfoRetrieval.CVStream;


namespace com.pelvevel.biz.search
{
    public abstract class BaseSearchCriteria
    {
        /// <summary>
        /// Returned unchanged by DownloadCenterResponse; nothing in this class assigns it, so
        /// derived classes fill it.
        /// </summary>
        protected CVDownloadCenterResp downloadCenterSearchResponse;
        protected Pelvevel.InfoRetrieval.QueryProcessingInfo processingInfo;

        /// <summary>
        /// Authenticator bound to the user's own AD domain; InitADAuthenticator replaces it on
        /// every call, whether or not authentication then succeeds.
        /// </summary>
        protected DM2WebLib.Security.Authenticator security = null;
        /// <summary>
        /// Set by InitADAuthenticator only when the user's domain has a positive resourceId; set
        /// back to null when the user cannot be mapped into that resource domain.
        /// </summary>
        protected DM2WebLib.Security.Authenticator resourceDomainSecurity = null;
        /// <summary>
        /// Created by InitLNAuthenticator for the Domino login of a user whose domain is an LDAP
        /// provider.
        /// </summary>
        protected DM2WebLib.Security.domino.DominoAuthenticator dominoAuth = null;
        protected DM2WebLib.Security.DominoDirAuthenticator dominoSecurity = null;

        /// <summary>
        /// Read by the canBuild* properties and ConsolidateGalaxySecurityGroup without null checks,
        /// so it must be assigned before they run.
        /// </summary>
        protected CVSearchReq searchRequest;
        /// <summary>
        /// InitADAuthenticator and InitLNAuthenticator append to its errList before throwing, so it
        /// has to exist before either of them can fail.
        /// </summary>
        protected CVSearchResp searchResponse;

        #region Abstract Methods
        public abstract void InitiateFederatedSearch();

        internal abstract void init(CVSearchReq req);

        public abstract void InitiateSearch();
        #endregion

        /// <summary>
        /// Replaces both the regular and the Domino password on the request with the result of
        /// dmConf.decodePass, changing the request object in place. Either user block may be null
        /// and is then skipped. Because the stored value is overwritten, any code that reads the
        /// request afterwards sees the decoded form.
        /// </summary>
        protected void processRequest(CVSearchReq req)
        {
            if (req.userInformation != null)
             {
                 String pwd = req.userInformation.password;
                 req.userInformation.password = dmConf.decodePass(pwd);
             }
            if (req.dominoUserInformation != null)
            {
                String pwd = req.dominoUserInformation.password;
                req.dominoUserInformation.password = dmConf.decodePass(pwd);
            }
        }

        /// <summary>
        /// Resolves by user id only, passing an empty GUID, so a userId of zero or less makes
        /// GetMailBoxUserInfo throw. The result is the GUID chosen there, which is the
        /// resource-domain GUID when the user could be mapped into one.
        /// </summary>
        public static string GetMailBoxGuid(int userId)
        {
            return GetMailBoxUserInfo(userId)?.userGuid;
        }

        /// <summary>
        /// Builds a UserInfo holding the mailbox GUID, domain and SMTP address for a user,
        /// preferring the resource domain linked to the user's AD domain. Results are cached, so
        /// later calls for the same GUID skip every directory bind. A failed service-account bind
        /// throws before anything is cached.
        /// </summary>
        public static UserInfo GetMailBoxUserInfo(int userId, string userGuid = "")
        {
            string functionName = "BaseSearchCriteria:GetMailBoxGuid";

            UserInfo userInfo = null;

            // At least one identifier is required: userId 0 together with an empty userGuid throws
            // here.
            if (userId <= 0 && string.IsNullOrEmpty(userGuid))
            {
                throw new Exception("GetMailboxUserInfo needs at-least one input - Either userId or userGuid");
            }

            string username = string.Empty;
            // All three arguments are passed by ref, so userId, userGuid and username hold
            // whatever this lookup leaves in them; the cache key below is built from the GUID
            // after the call.
            dmSecurity.GetUserInfo(ref userId, ref userGuid, ref username);


            // For a GUID abc the key is ResourceDomainUserInfoForUserGuid_abc, shared by every
            // caller that resolves the same user.
            string key = String.Format("ResourceDomainUserInfoForUserGuid_{0}", userGuid);
            userInfo = DM2Cache.CacheImpl.Get(key) as UserInfo;

            if (userInfo != null)
            {
                return userInfo;
            }

            // Starts from the user's own GUID; it is replaced only when the resource-domain lookup
            // below succeeds.
            userInfo = new UserInfo();
            userInfo.userGuid = userGuid;

            int providerId = 0;
            dmSecurity ds = new dmSecurity();
            // providerId starts at 0 and is read after the call, so a user for whom the lookup
            // sets nothing takes the Domino branch below.
            ds.GetProviderIdOfUser(userId, ref providerId);

            //no ad provider id on the user means the User is a domino user
            if (0 == providerId)
            {
                userInfo.userGuid = userGuid;
                // Domino users get the CS domain info and are cached at once, with no AD bind.
                userInfo.domain = WebUtilities.GetCSDomainInfo();
                DM2Cache.CacheImpl.Add(key, userInfo);
                return userInfo;
            }

            // item may be null or a non-AD provider; both fall through to the logging branch
            // further down, and the UserInfo is still cached with this item as its domain.
            DM2ContentIndexingMsg.DomainInfo item = SearchUtils.GetDomainItem(providerId, dmSecurity.Columns_GetProviders.NONE);
            userInfo.domain = item;

            // The authenticator is disposed at the end of the block; only values copied into
            // userInfo outlive it.
            using (Authenticator security = new Authenticator())
            {
                if (null != item && item.serviceType == (int)ProviderType.AD)
                {
                    security.ADServerName = item.hostName;
                    // Binds with the domain's service account, decrypting its stored password
                    // first, not with the end user's credentials.
                    if (security.AuthenticateAgainstAD(
                        item.serviceUserName,
                        DM2WebLib.dmConf.GetDecryptedPassword(item.servicePassword),
                        item.domainName,
                        item.secureLDAP,
                        0,
                        ""))
                    {
                        // The user is selected on this authenticator before security.UserSID is
                        // read in the resource-domain branch.
                        security.SearchUserName = username;

                        // A positive resourceId links this domain to a separate resource domain,
                        // whose account for the user supplies the mailbox GUID and SMTP address.
                        if (item.resourceId > 0)
                        {
                            using (Authenticator resourceDomainSecurity = new Authenticator())
                            {
                                DM2ContentIndexingMsg.DomainInfo resourceItem = SearchUtils.GetDomainItem(item.resourceId, dmSecurity.Columns_GetProviders.NONE);

                                resourceDomainSecurity.ADServerName = resourceItem.hostName;

                                if (resourceDomainSecurity.AuthenticateAgainstAD(
                                    resourceItem.serviceUserName,
                                    DM2WebLib.dmConf.GetDecryptedPassword(resourceItem.servicePassword),
                                    resourceItem.domainName,
                                    resourceItem.secureLDAP,
                                    0,
                                    ""))
                                {
                                    string sResourceDomainUsername = string.Empty;

                                    // this is added in case some domains are out of sync or some domains dont have resource userguid
                                    if (dmConf.AllowFakeResourceDomainUser)
                                    {
                                        // Builds the name without a directory lookup: the part
                                        // after the first backslash of the login name is joined to
                                        // the resource domain name, so CORP\jdoe and plain jdoe,
                                        // with resource domain RES, both become RES\jdoe.
                                        string nonDomainUserName = username;
                                        if (nonDomainUserName.Contains('\\'))
                                        {
                                            nonDomainUserName = nonDomainUserName.Substring(nonDomainUserName.IndexOf("\\") + 1);
                                        }

                                        sResourceDomainUsername = resourceItem.domainName + "\\" + nonDomainUserName;
                                    }
                                    else
                                    {
                                        // Otherwise the name comes from the resource domain by the
                                        // SID found in the primary bind, and it may come back
                                        // empty.
                                        sResourceDomainUsername = resourceDomainSecurity.GetResourceDomainUserDisplayName(security.UserSID);
                                    }

                                    // An empty name means the user could not be found in the
                                    // resource domain; userInfo then keeps the primary domain item
                                    // and the original GUID, with the SMTP address left unset.
                                    if (!string.IsNullOrEmpty(sResourceDomainUsername))
                                    {

                                        // Domain, GUID and SMTP address all switch to the resource
                                        // domain together, so the cached entry describes one
                                        // account.
                                        userInfo.domain = resourceItem;

                                        resourceDomainSecurity.SearchUserName = sResourceDomainUsername;
                                        GlobalInitializer.getLogger().DebugLvl(functionName, 2, "The Resource Domain :[{0}] and UserName:[{1}]",
                                            resourceItem.domainName,
                                            sResourceDomainUsername);

                                        // Read after SearchUserName is set on the resource
                                        // authenticator, so they describe the resource-domain
                                        // account rather than the logged-in one.
                                        userInfo.userGuid = resourceDomainSecurity.ADUserGUID;
                                        userInfo.smtpAddress = resourceDomainSecurity.SMTPAddress;
                                        GlobalInitializer.getLogger().DebugLvl(functionName, 4, "The Resource Domain :[{0}] and the GUID:[{1}]. SMTP: [{2}]",
                                            sResourceDomainUsername,
                                            userInfo.userGuid,
                                            userInfo.smtpAddress);
                                    }
                                    else
                                    {
                                        GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Could not find the user in Domain :[{0}]", resourceItem.domainName);
                                        GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Proceeding with the current logged in domain:[{0}]", item.domainName);
                                        resourceItem = null;
                                    }
                                }
                                else
                                {
                                    // A failed resource bind is only logged; the primary-domain
                                    // result is still cached and returned.
                                    GlobalInitializer.getLogger().DebugLvl(functionName, 1, "The Mail domain authentication failed for the registered name server [{0}]", resourceDomainSecurity.ADServerName);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Wrong service credentials end the call with an exception carrying the
                        // service-user message; nothing is cached, so the next call retries the
                        // binds.
                        CVSearchResp failureResponse = new CVSearchResp();
                        Error error = new Error();
                        error.errorCode = (int)(EndUserSearchErrorMessages.INCORRECT_SERVICE_USER_CREDENTIAL);
                        error.errLogMessage = "The Service user credential is not correct";
                        failureResponse.errList.Add(error);
                        throw new Exception(error.errLogMessage);
                    }
                }
                else
                {
                    // A missing or non-AD provider is only logged; userInfo keeps the GUID and the
                    // item, which may be null, as its domain.
                    GlobalInitializer.getLogger().DebugLvl(functionName, 1,
                        "Unable to get AD information. Possible reasons:[Domain Item:{0} or ProviderType:[{1}]",
                        item,
                        (item == null) ? string.Empty : item.serviceType.ToString());
                }
            }

            // Every AD path that does not throw reaches this cache write, including failed
            // resource binds, so those outcomes are reused by later calls for the same GUID.
            DM2Cache.CacheImpl.Add(key, userInfo);
            return userInfo;
        }

        /// <summary>
        /// Sets up the security field for the user's AD domain and, when the domain links a
        /// resource domain, the resourceDomainSecurity field. It follows the same steps as
        /// GetMailBoxUserInfo but keeps the authenticators instead of copying values out. A wrong
        /// service credential adds an error to searchResponse and throws. A null or non-AD item
        /// only logs and leaves security as a new, unauthenticated authenticator.
        /// </summary>
        protected virtual void InitADAuthenticator(string userName, DomainInfo item)
        {
            string functionName = "BaseSearchCriteria:InitADAuthenticator";

            security = new Authenticator();
            
            if (null != item && item.serviceType == (int)ProviderType.AD)
            {
                security.ADServerName = item.hostName;

                //if not set, it will inevitably fail. To fix , we fetch the password from DB for the item.
                if (string.IsNullOrEmpty(item.servicePassword))
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Missing service password.. fetching it now for domain {0} before authenticating..", item.domainName);
                    // The replacement item is fetched by domain name and is used for every later
                    // step, including the resourceId check.
                    item = WebUtilities.GetFullDomainInfo(item.domainName);
                }

                if (security.AuthenticateAgainstAD(
                    item.serviceUserName,
                    DM2WebLib.dmConf.GetDecryptedPassword(item.servicePassword),
                    item.domainName,
                    item.secureLDAP,
                    0,
                    ""))
                {
                    security.SearchUserName = userName;

                    //CV:Security Issue
                    //In case of galaxy. SidHistory is a user in PST forest and a different one on resource forest, then
                    //current user will point to the SIDHistory only.
                    //To prevent that, which will cause accessing data from a different forest and also returns 
                    //incorrect resultset, all the testing should be done on the correct resource forest user sid
                    if (item.resourceId > 0)
                    {
                        using (Authenticator resourceDomainSecurity = this.resourceDomainSecurity = new Authenticator())
                        {
                            DM2ContentIndexingMsg.DomainInfo resourceItem = SearchUtils.GetDomainItem(item.resourceId, dmSecurity.Columns_GetProviders.NONE);

                            this.resourceDomainSecurity.ADServerName = resourceItem.hostName;

                        // Binds to the resource domain with that domain's own service account,
                        // separate from the primary bind above.
                        if (this.resourceDomainSecurity.AuthenticateAgainstAD(
                            resourceItem.serviceUserName,
                            DM2WebLib.dmConf.GetDecryptedPassword(resourceItem.servicePassword),
                            resourceItem.domainName,
                            resourceItem.secureLDAP,
                            0,
                            ""))
                        {
                                string sResourceDomainUsername = string.Empty;

                                // this is added in case some domains are out of sync or some domains dont have resource userguid
                                if (dmConf.AllowFakeResourceDomainUser)
                                {
                                    // Same name rule as in GetMailBoxUserInfo: the text after the
                                    // first backslash, prefixed with the resource domain name, so
                                    // CORP\jdoe becomes RES\jdoe.
                                    string nonDomainUserName = userName;
                                    if (nonDomainUserName.Contains('\\'))
                                    {
                                        nonDomainUserName = nonDomainUserName.Substring(nonDomainUserName.IndexOf("\\") + 1);
                                    }

                                    sResourceDomainUsername = resourceItem.domainName + "\\" + nonDomainUserName;
                                }
                                else
                                {
                                    //resource security is used to get userguid from the domain so sidhistory is not involved
                                    //as we are passing the usersid of SIDHistory user object which will return correct
                                    //value and can be used to query the data
                                    sResourceDomainUsername = this.resourceDomainSecurity.GetResourceDomainUserDisplayName(security.UserSID);
                                }

                                // On success the method returns at once, with both the security
                                // and resourceDomainSecurity fields set.
                                if (!string.IsNullOrEmpty(sResourceDomainUsername))
                                {
                                    this.resourceDomainSecurity.SearchUserName = sResourceDomainUsername;
                                    GlobalInitializer.getLogger().DebugLvl(functionName, 2, "The Resource Domain :[{0}] and UserName:[{1}]",
                                        resourceItem.domainName,
                                        sResourceDomainUsername);

                                    GlobalInitializer.getLogger().DebugLvl(functionName, 5, "The Resource Domain :[{0}] and the GUID:[{1}]",
                                        sResourceDomainUsername,
                                        this.resourceDomainSecurity.ADUserGUID);
                                    return;
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Could not find the user in Domain :[{0}]", resourceItem.domainName);
                                    GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Proceeding with the current logged in domain:[{0}]", item.domainName);
                                    resourceItem = null;
                                    // Clearing the field leaves only security set, so the search
                                    // proceeds with the logged-in domain, as the log message
                                    // states.
                                    this.resourceDomainSecurity = null;
                                }
                            }
                            else
                            {
                                // A failed resource bind is only logged; resourceDomainSecurity is
                                // not cleared on this path.
                                GlobalInitializer.getLogger().DebugLvl(functionName, 1, "The Mail domain authentication failed for the registered name server [{0}]", this.resourceDomainSecurity.ADServerName);
                            }
                        }
                    }
                }
                else
                {
                    // Unlike GetMailBoxUserInfo, the error is recorded in searchResponse.errList
                    // before throwing, so the caller's response carries the
                    // INCORRECT_SERVICE_USER_CREDENTIAL code.
                    Error error = new Error();
                    error.errorCode = (int)(EndUserSearchErrorMessages.INCORRECT_SERVICE_USER_CREDENTIAL);
                    error.errLogMessage = "The Service user credential is not correct";
                    searchResponse.errList.Add(error);
                    throw new Exception(error.errLogMessage);
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1, 
                    "Unable to get AD information. Possible reasons:[Domain Item:{0} or ProviderType:[{1}]", 
                    item,
                    (item == null) ? string.Empty : item.serviceType.ToString());
            }

        }

        /// <summary>
        /// Logs the user into Domino with the user name and password from the given UserInfo when
        /// its domain is an LDAP provider, and keeps the authenticator in dominoAuth. Returns the
        /// login result, and also returns false when the user is null or the provider type differs.
        /// A login exception is logged, recorded in searchResponse as
        /// INCORRECT_DOMINO_USER_CREDENTIAL with its message, and rethrown.
        /// </summary>
        protected virtual bool InitLNAuthenticator(UserInfo userInformation)
        {
            string functionName = "EndUserSearchCriteria:InitLNAuthenticator";

            bool retVal = false;
            if (null != userInformation && userInformation.domain.serviceType == (int)ProviderType.LDAP)
            {
                try
                {
                    dominoAuth = new DM2WebLib.Security.domino.DominoAuthenticator();
                    retVal = dominoAuth.DominoLogin(userInformation.userName,
                                                                  userInformation.password,
                                                                  userInformation.domain.hostName,
                                                                  userInformation.domain.domainName,
                                                                  userInformation.domain.port);
                }
                catch (System.Exception e)
                {
                    GlobalInitializer.getLogger().logException(functionName, e);
                    Error error = new Error();
                    error.errorCode = (int)(EndUserSearchErrorMessages.INCORRECT_DOMINO_USER_CREDENTIAL);
                    error.errLogMessage = e.Message;
                    searchResponse.errList.Add(error);

                    throw e;
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1,
                    "Unable to get LN information. Possible reasons:[User Information:{0} or ProviderType:[{1}]",
                    userInformation,
                    (userInformation == null) ? string.Empty : System.Enum.GetName(typeof(ProviderType), userInformation.domain.serviceType));
            }
            return retVal;
        }

        /// <summary>
        /// Collects the appIdList entries of every galaxy group after
        /// ConsolidateGalaxySecurityGroup has merged groups that share a ccn. Ids are appended
        /// without removing duplicates, and groups with no list add nothing.
        /// </summary>
        protected List<int> GetPermittedSubclientIds()
        {
            List<int> permittedSubclientIds = new List<int>();

            // Loop over all accessible galaxy Ccns
            foreach (var kvp in ConsolidateGalaxySecurityGroup())
            {
                if (null != kvp.Value)
                {
                    CVGalaxySecurityGroup eachGroup = kvp.Value;

                    if (eachGroup.appIdList != null)
                    {
                        permittedSubclientIds.AddRange(eachGroup.appIdList);
                    }
                }
            }

            return permittedSubclientIds;
        }

        /// <summary>
        /// Maps each application id to the folder names to search, read from the
        /// compliance-archiver root-folders XML setting; any id left without folders gets Inbox.
        /// </summary>
        protected Dictionary<int, List<string>> GetComplianceArchiversSearchFolders(IEnumerable<int> appIds)
        {
            string functionName = "BaseSearchCriteria::GetComplianceArchiversSearchFolders";

            // An empty setting skips parsing, so every id ends up with only Inbox.
            string sComplianceArchivesRootFolders = GenericUtils.GetDMSetting<string>(Constants.COMPLIANCEARCHIVER_ROOTFOLDERS_XML, string.Empty);

            Dictionary<int, List<string>> sRetVal = new Dictionary<int, List<string>>();

            // Initialize all subclients (This adds default folder = "Inbox" for subclients with no tag)
            foreach (int eachAppId in appIds)
            {
                // Dictionary.Add throws on a repeated key, so appIds must hold distinct values.
                sRetVal.Add(eachAppId, new List<string>());
            }

            // Load the search xml if any settings are present
            if (!string.IsNullOrEmpty(sComplianceArchivesRootFolders))
            {
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(sComplianceArchivesRootFolders);

                    // Get folders each subclient id
                    foreach (int subclientId in appIds)
                    {
                        // Expected shape: a subclients root with subclient elements keyed by an id
                        // attribute, each holding folder children. For id 5 with folders Sent and
                        // one empty folder, the list becomes [Sent]; an id with no matching
                        // element keeps an empty list at this stage.
                        System.Xml.XmlNode subClientNode = doc.SelectSingleNode(string.Format("/subclients/subclient[@id=\"{0}\"]", subclientId));

                        if (subClientNode != null)
                        {
                            foreach (System.Xml.XmlNode folder in subClientNode.SelectNodes("folder"))
                            {
                                if (!string.IsNullOrEmpty(folder.InnerText))
                                {
                                    sRetVal[subclientId].Add(folder.InnerText);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Malformed XML is logged and not rethrown; ids filled before the failure keep
                    // their folders, and the rest fall back to Inbox below.
                    GlobalInitializer.getLogger().logException(functionName, ex);
                }
            }

            // if no folders are tagged, we default to "Inbox"
            foreach (int subclientId in appIds)
            {
                // Runs after parsing, so both a missing setting and an id whose folder elements
                // are all empty end up with Inbox.
                if (0 == sRetVal[subclientId].Count)
                {
                    sRetVal[subclientId].Add("Inbox");
                }
            }

            return sRetVal;
        }
        #region virtual methods

        /// <summary>
        /// Returns null unless a derived class overrides it; the other virtual members in this
        /// region likewise return null or an empty string.
        /// </summary>
        public virtual object InitiateSearchEx(SearchType type) { return null; }

        /// <summary>
        /// This API returns QueryBuilder object,that encapsulates the query created from search parameters
        /// </summary>
        /// <param name="executeSearch"></param>
        /// <returns></returns>
        public virtual string InitiateSearch(bool executeSearch, bool cacheQueryBuilder = false, string queryBuilderCacheKey = "")
        {
            return string.Empty;
        }

        public virtual object SearchSuggestions(string fieldName, CVSearchReq req, string prefix, bool findAny = false)
        {
            return null;
        }

        public virtual CVSearchResp GetStatistics(CVSearchReq req)
        {
            return null;
        }

       
        // FileItem
        public virtual List<string> BrowseFolder(string subClient, CVSearchReq req, string fieldName, string baseEntity)
        {
            return null;
        }

        public virtual List<BrowseData> BrowseFolderData(string subClient, CVSearchReq req, string fieldName, string baseEntity, string delegateName = "", bool fileSystem = true)
        {
            return null;
        }

        public virtual List<string> BrowseClients(CVSearchReq req)
        {
            return null;
        }

        //olk-mess
        public virtual System.Collections.Generic.Dictionary<long, long> GetJobIDCountsForFileMarkers(System.Collections.Generic.List<DM2ContentIndexingMsg.CIServer> listOfCIServer, System.Collections.Generic.List<long> jobIds, int commcellID)
        {
            return null;
        }


        #endregion
        public CVDownloadCenterResp DownloadCenterResponse
        {
            get
            {
                return this.downloadCenterSearchResponse;
            }
        }


        /// <summary>
        /// Looks up the CI server for a cloud id in three steps: the data-service cache, then a
        /// data-service fetch for the same id, then a lookup by client id. Returns null when all
        /// three miss, after logging each miss.
        /// </summary>
        protected CIServer GetCIServerInfo(int clientId, int cloudId)
        {

            DataServiceHelper dataServiceHelper = new DataServiceHelper(0);
            CIServer ciServer = (dataServiceHelper.getCachedData("CIServer", cloudId) as CIServer);
            if (null == ciServer)
            {

                const String FUNCTION_NAME = "BaseSearchCriteria:GetCIServerInfo";

                GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 4, "Data not found for clientid:[{0}] and cloudid:[{1}]. Going to fetch from db.", clientId, cloudId);
                ciServer = dataServiceHelper.getData("CIServer", cloudId) as CIServer;

                if (null == ciServer)
                {
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 4, "Server info is not found for cloudId:[{0}], trying with clientId", cloudId);
                    ciServer = CIServerImpl.getCIServerByClientId(clientId, cloudId);

                    if (null == ciServer)
                    {
                        GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 4, "Server info not found for cloudId:[{0}] and clientId[{1}]", cloudId, clientId);
                    }

                }
            }
            return ciServer;
        }

        public virtual bool DropPrunedItemsFromResponse
        {
            // Always false in the base class.
            get { return false; }

        }

        public bool SearchingAllSubClients { get; set; }

        /// <summary>
        /// canBuildFileSecurityCriteria and canBuildEmailSecurityCriteria read these flags to leave
        /// out one kind of item in end-user mode.
        /// </summary>
        protected virtual bool showFilesOnly { get; set; }

        protected virtual bool showEmailsOnly { get; set; }

        /// <summary>
        /// IsCloudMode, IsMultiNode and IsV2Schema change only through the Set* methods below.
        /// </summary>
        protected bool IsCloudMode { get; private set; }

        protected bool IsMultiNode { get; private set; }

        protected bool IsV2Schema { get; private set; }

        /// <summary>
        /// Each server overwrites the flag, so the last entry decides: [CE archiver, other server]
        /// gives false, and [other server, SP archiver] gives true. A null or empty list leaves the
        /// previous value.
        /// </summary>
        protected void SetCloudMode(List<CIServer> listOfCIServer)
        {
            if (listOfCIServer != null)
            {
                foreach (CIServer selectedCIServer in listOfCIServer)
                {
                    this.IsCloudMode = selectedCIServer.serverType == AppMsg.CloudServerType.CVCloud_CEArchiver_e ||
                                       selectedCIServer.serverType == AppMsg.CloudServerType.CVCloud_SPArchiver_e;
                }
            }
        }

        protected void SetMultiNode(List<CIServer> listOfCIServer)
        {
            if (listOfCIServer != null)
            {
                // True if any server is a multi-node data source; a null list leaves the flag as
                // it was.
                IsMultiNode = listOfCIServer.Exists(selectedCIServer => selectedCIServer.isMultiNodeDataSource);
            }
        }

        protected void SetIsV2Schema(List<CIServer> listOfCIServer)
        {
            // Every server must use schema version 2. A null list gives false, but an empty list
            // gives true, because All over no items is true.
            this.IsV2Schema = listOfCIServer != null && listOfCIServer.All(server => server.schemaVersion == 2);
        }
        public CVSearchReq SearchRequest
        {
            get
            {
                return this.searchRequest;
            }
        }

        public CVSearchResp SearchResponse
        {
            get
            {
                return this.searchResponse;
            }
        }

        protected virtual void saveSearchQuery(bool saveQuery)
        {
        }

        #region file folder and security filters
        public bool canBuildFileCriteria
        {
            get
            {
                // True when the request has at least one file filter; searchRequest and its
                // advSearchGrp must be non-null.
                if (searchRequest.advSearchGrp.fileFilter == null || searchRequest.advSearchGrp.fileFilter.Count == 0)
                    return false;

                return true;
            }
        }

        public bool canBuildFileSecurityCriteria
        {
            get
            {
                // End-user mode needs user information and must not be limited to emails.
                // Discovery mode needs a discovery filter that has at least one entry and whose
                // mode is FILE or BOTH; filters with no entries are ignored. Any other mode gives
                // false.
                if (searchRequest.mode == SiteMode.END_USER)
                {
                    if ((searchRequest.userInformation != null) && (!showEmailsOnly))
                        return true;
                    else
                        return false;
                }
                else if (searchRequest.mode == SiteMode.DISCOVERY)
                {
                    if (searchRequest.advSearchGrp.discoveryFilter != null && searchRequest.advSearchGrp.discoveryFilter.Count > 0)
                    {
                        foreach (CVDiscoveryFilter discoveryFilter in searchRequest.advSearchGrp.discoveryFilter)
                        {
                            if (discoveryFilter.filters != null && discoveryFilter.filters.Count > 0)
                            {
                                if (discoveryFilter.mode == DiscoveryOptions.FILE || discoveryFilter.mode == DiscoveryOptions.BOTH)
                                    return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
        #endregion

        #region email filter
        public bool canBuildEmailCriteria
        {
            get
            {
                // Same test as canBuildFileCriteria, applied to emailFilter.
                if (searchRequest.advSearchGrp.emailFilter == null || searchRequest.advSearchGrp.emailFilter.Count == 0)
                    return false;

                return true;
            }
        }

        public bool canBuildEmailSecurityCriteria
        {
            get
            {
                // Unlike the file version, end-user mode checks only showFilesOnly and does not
                // require user information. Discovery mode looks for a filter with entries whose
                // mode is EMAIL or BOTH.
                if (searchRequest.mode == SiteMode.END_USER)
                {
                    if (!showFilesOnly)
                        return true;
                }
                else if (searchRequest.mode == SiteMode.DISCOVERY)
                {
                    if (searchRequest.advSearchGrp.discoveryFilter != null && searchRequest.advSearchGrp.discoveryFilter.Count > 0)
                    {
                        foreach (CVDiscoveryFilter discoveryFilter in searchRequest.advSearchGrp.discoveryFilter)
                        {
                            if (discoveryFilter.filters != null && discoveryFilter.filters.Count > 0)
                            {
                                if (discoveryFilter.mode == DiscoveryOptions.EMAIL || discoveryFilter.mode == DiscoveryOptions.BOTH)
                                    return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
        #endregion

        #region common filter
        public bool canBuildCommonCriteria
        {
            get
            {
                // Same non-empty test, applied to commonFilter; canBuildCustomCriteria below does
                // the same for customFilter.
                if (searchRequest.advSearchGrp.commonFilter == null || searchRequest.advSearchGrp.commonFilter.Count == 0)
                    return false;

                return true;
            }
        }
        #endregion

        public bool canBuildCustomCriteria
        {
            get
            {
                if (searchRequest.advSearchGrp.customFilter == null || searchRequest.advSearchGrp.customFilter.Count == 0)
                    return false;

                return true;
            }
        }

        #region Exchange Fix
        /// <summary>
        /// Folds galaxy groups that share a ccn into one entry keyed by ccn. When a ccn repeats,
        /// the earlier group's app ids and clients are appended to the later group object, which
        /// then replaces it in the map. For ccn 2 with app ids [1] and then [3], the entry for 2 is
        /// the second group holding [3, 1]. Merging changes the request's own group objects, not
        /// copies.
        /// </summary>
        protected Dictionary<int, CVGalaxySecurityGroup> ConsolidateGalaxySecurityGroup()
        {
            // Loop over all accessible galaxy Ccns
            Dictionary<int, CVGalaxySecurityGroup> debug = new Dictionary<int, CVGalaxySecurityGroup>();
            foreach (CVGalaxySecurityGroup eachGroup in searchRequest.advSearchGrp.galaxyFilter)
            {
                CVGalaxySecurityGroup existingGroup = eachGroup;
                // A ccn not yet in the map skips merging and is stored as is below.
                if(debug.TryGetValue(eachGroup.ccn, out existingGroup))
                {
                    if (existingGroup != null)
                    {
                        if (existingGroup.appIdList != null)
                        {
                            if (eachGroup.appIdList == null)
                                eachGroup.appIdList = existingGroup.appIdList;
                            else
                                eachGroup.appIdList.AddRange(existingGroup.appIdList);
                        }
                        if (existingGroup.clients != null)
                        {
                            if (eachGroup.clients == null)
                                eachGroup.clients = existingGroup.clients;
                            else
                                eachGroup.clients.AddRange(existingGroup.clients);
                    }
                    }
                }
                debug[eachGroup.ccn] = eachGroup;
            }
            return debug;
        }
        #endregion Exchange Fix

        #region stream builder
        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        public virtual CVStream ExecuteStream()
        {

            return null;

        }

        #endregion

    }
}
