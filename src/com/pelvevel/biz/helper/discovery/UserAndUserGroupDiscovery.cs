/*
 * Resolves a user's discovery compliance users and groups from the security database and caches
 * each result by user GUID. The constructor validates the request and settles the domain and
 * CommServ host names. For a directory domain it looks up the provider row; for the AD service
 * type it authenticates with the service account and replaces the request's group list with the
 * user's directory groups. Any constructor failure is logged and swallowed, which leaves the
 * object partly set up. getDiscoveryComplianceUsersAndGroups then checks the cache, queries the
 * database and caches the result, and the static wrapper builds the request from a message-side
 * UserInfo.
 */
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using DM2WebLib.Security;
using System.Data;
using DM2WebLib;
using DM2WebDB;
using com.pelvevel.biz.common;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using EvDebugLvl = DM2WebLib.Utils.EvDebugLvl;
using DomainInfo = DM2ContentIndexingDataContract.DomainInfo;
using Error = DM2ContentIndexingDataContract.Error;

namespace com.pelvevel.biz.com.pelvevel.biz.helper.discovery
{
    /*
 * This class is Helper class for UI, It provides fix  for EvWeb to recheck user and user groups are member or not, this is for before Discovery start
 */

    public class UserAndUserGroupDiscovery
    {
        /// <summary>
        /// domainName stays empty for CommServ users or when no domain is given, and an empty
        /// domainName skips the directory lookup in initialize.
        /// </summary>
        private string UserName, domainName, CS;
        private DM2WebDB.dmInterface.IdmSecurity dbSecurity;
        private Authenticator security;
        /// <summary>
        /// Holds errors recorded by initAD; any entry here keeps results from being cached.
        /// </summary>
        private GetAllUserAndGroupListResp resp;

        private GetAllUserAndGroupListReq req;

        /*
         * Constructor to initialize member variable 
         * set the value for passed usrname
         * 
         */
        public UserAndUserGroupDiscovery(GetAllUserAndGroupListReq req)
        {
            // An empty user name throws before req is stored, and the catch swallows it, so a
            // later getDiscoveryComplianceUsersAndGroups returns an InvalidInput error. A null
            // req, user or domain also ends up in the catch as a NullReferenceException.
            try
            {
                if (string.IsNullOrEmpty(req.user.userName))
                {
                    throw new ArgumentNullException("UserName");
                }
                UserName = req.user.userName;
                if (string.IsNullOrEmpty(req.user.domain.domainName) || req.user.domain.isCS)
                {
                    domainName = string.Empty;
                }
                else
                {
                    domainName = req.user.domain.domainName;
                }
                if (string.IsNullOrEmpty(req.user.domain.commServ))
                {
                    // With no CommServ given, the configured host name is used.
                    CS = dmConf.getCommServHostName();
                }
                else
                {
                    CS = req.user.domain.commServ;
                }

                this.req = req;

                initialize();

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("UserAndUserGroupDiscovery(GetAllUserAndGroupListReq)", e);
            }

        }

        // Initial setup
        private void initialize()
        {
            string session = "UserAndUserGroupDiscovery:initialize()";
            dmSecurity ds = new dmSecurity();
            dbSecurity = dmSecurity.instance();
            // Only a named, non-CommServ domain is looked up, and only the first provider row
            // returned is used.
            if (!string.IsNullOrEmpty(domainName)) //AD Support
            {
                DataRow[] rows = dbSecurity.GetProvider(domainName); // will get always AD one (for onr user single time);
                if (rows != null && rows.Length != 0)
                {
                    DomainInfo item = (DomainInfo)WebUtilities.GetDomainInfo(rows[0], true); //include service password.
                    // Service type 3 is only logged, type 2 authenticates and fetches groups, and
                    // any other type does nothing.
                    if (item.serviceType == 3/*OU*/)
                    {
                        GlobalInitializer.getLogger().DebugLvl(session, EvDebugLvl.INFO_LVL_10, $"Input is for LN. DomainName : [{item.domainName}]");
                    }
                    else if (item.serviceType == 2/*AD*/)
                    {
                        initAD(item);
                        // The groups replace req.user.groupList only when the directory returns at
                        // least one, so an empty result keeps whatever list the caller sent.
                        List<string> Results = WebUtilities.getGroupsFromAD(security, false);
                        if (Results != null && Results.Count > 0)
                        {
                            req.user.groupList = Results;
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(session, EvDebugLvl.INFO_LVL_5, $"User service type: [{item.serviceType.ToString()}]. Nothing to do.");
                    }
                }

            }

        }


        /*
        * this function set the provider for User authentier and user groups
        */
        private void initAD(DomainInfo item)
        {
            // A new Authenticator is created on each call. With a null item it stays unconfigured
            // and no error is raised. On a successful login the search user is set, so the group
            // lookup targets this user.
            security = new Authenticator();
            if (item != null)
            {
                security.ADServerName = item.hostName;
                if (security.AuthenticateAgainstAD(item.serviceUserName, dmConf.GetDecryptedPassword(item.servicePassword), item.domainName, item.secureLDAP, 0, ""))
                {
                    security.SearchUserName = UserName;
                }
                else
                {
                    // A failed service login records ServiceCredentiailIsWrong in resp and then
                    // throws. The constructor's catch swallows the throw, and the recorded error
                    // keeps results from being cached.
                    Error errObj = new Error();
                    errObj.errorCode = (int)ErrorCountails.ServiceCredentiailIsWrong;
                    errObj.errLogMessage = "The Service user credential is not correct";
                    if (resp == null)
                    {
                        resp = new GetAllUserAndGroupListResp();
                    }
                    if (resp.errlist == null)
                    {
                        resp.errlist = new List<Error>();
                    }
                    resp.errlist.Add(errObj);
                    throw new Exception(errObj.errLogMessage);
                }
            }
        }

        public GetAllUserAndGroupListResp getDiscoveryComplianceUsersAndGroups()
        {
            GetAllUserAndGroupListResp res = null;
            try
            {
                // Also covers a constructor that failed before req was stored.
                if (req == null || req.user == null || string.IsNullOrWhiteSpace(req.user.userGuid) )
                {
                    res = new GetAllUserAndGroupListResp();
                    res.errlist = new List<Error>();
                    res.errlist.Add(utils.AddError(ErrorCountails.InvalidInput, "Userguid is not provided", "getDiscoveryComplianceUsersAndGroups"));
                    return res;
                }

                // Cache entries are stored under DISCOVERY_RESPONSE and keyed by user GUID; a hit
                // of the right type skips the database.
                object cacheObj = CacheImpl.Get("DISCOVERY_RESPONSE", req.user.userGuid);
                if (cacheObj != null && cacheObj is GetAllUserAndGroupListResp)
                {
                    return cacheObj as GetAllUserAndGroupListResp;
                }
                res = dbSecurity.getDiscoveryComplianceUsersAndGroups(req);
                if (res != null && (resp == null || resp.errlist == null || resp.errlist.Count == 0))
                {
                    // Only non-null results are cached, and none built after a failed directory
                    // lookup, so such results are fetched again on the next call.
                    CacheImpl.AddToCustomEntity("DISCOVERY_RESPONSE", res, req.user.userGuid);
                    GlobalInitializer.getLogger().DebugLvl("getDiscoveryComplianceUsersAndGroups", EvDebugLvl.INFO_LVL_2, $"Added discovery user and usergroup to cache for userguid [{req.user.userGuid}]");
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes a response with an UNEXPECTED_RESULT error instead of a
                // throw.
                GlobalInitializer.getLogger().logException("getDiscoveryComplianceUsersAndGroups", ex);
                res = new GetAllUserAndGroupListResp();
                res.errlist = new List<Error>();
                res.errlist.Add(utils.AddError(ErrorCountails.UNEXPECTED_RESULT, ex.Message, "getDiscoveryComplianceUsersAndGroups"));
            }
            return res;
        }

        /// <summary>
        /// Checks the cache itself before building anything, so a cache hit avoids the directory
        /// lookup in the constructor. The domain name is copied only for non-CommServ domains, and
        /// no CommServ is copied, so the configured host is used. A null userinfo is replaced with
        /// an empty one and passed on.
        /// </summary>
        public static GetAllUserAndGroupListResp getDiscoveryComplianceUsersAndGroupsWrap(DM2ContentIndexingMsg.UserInfo userinfo)
        {
            GetAllUserAndGroupListResp res = null ;
            if (userinfo == null)
            {
                GlobalInitializer.getLogger().DebugLvl("getDiscoveryComplianceUsersAndGroupsWrap", EvDebugLvl.INFO_LVL_1, "Input provided with empty user details");
                userinfo = new DM2ContentIndexingMsg.UserInfo();
            }
            object cacheObj = CacheImpl.Get("DISCOVERY_RESPONSE", userinfo.userGuid);

            if (cacheObj == null || !(cacheObj is GetAllUserAndGroupListResp))
            {
                GetAllUserAndGroupListReq req = new GetAllUserAndGroupListReq();
                req.user = new DM2ContentIndexingDataContract.UserInfo();
                req.user.userGuid = userinfo.userGuid;
                req.user.userName = userinfo.userName;
                req.user.domain = new DomainInfo();
                if (userinfo.domain != null && !string.IsNullOrEmpty(userinfo.domain.domainName) && !userinfo.domain.isCS)
                {
                    req.user.domain.domainName = userinfo.domain.domainName;
                }
                res = new UserAndUserGroupDiscovery(req).getDiscoveryComplianceUsersAndGroups();                
            }
            else
            {
                res = cacheObj as GetAllUserAndGroupListResp;
            }

            return res;
        }
    }
}
