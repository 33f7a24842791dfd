using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebLib;

namespace pelvevel.utils
{
    /// <summary>
    /// Helpers of the web server: its identity and folders, site settings and path checks.
    /// </summary>
    public static class WebUtilities
    {
        public static long getUnixTimeFromDateTime(DateTime time)
        {
            return Utilities.getUnixTimeFromDateTime(time);
        }

        /// <summary>True for a UNC path (\\host\share\...).</summary>
        public static bool CheckUncPath(string path)
        {
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
                && path.TrimStart('\\', '/').Length > 0;
        }

        public static bool GetHostnameFromUNCPath(string path, out string hostname)
        {
            hostname = null;
            if (!CheckUncPath(path))
                return false;
            hostname = path.TrimStart('\\', '/').Split('\\', '/')[0];
            return hostname.Length > 0;
        }

        /// <summary>The client id of this web server in the management server, 0 (or an error) where it is unknown.</summary>
        public static int getDestinationClientID(bool throwIfUnknown = false)
        {
            int clientId = 0;
            new DM2WebDB.dmClient().GetClientID(dmConf.getClientName(), ref clientId);
            if (clientId <= 0 && throwIfUnknown)
                throw new CustomException(1001, string.Format("The web server client [{0}] is not known", dmConf.getClientName()));
            return clientId;
        }

        public static int getBatchLimit()
        {
            return dmConf.GetGenericIntVal("BatchLimit", 1000);
        }

        public static int getAddItemToContainerLimit()
        {
            return dmConf.GetGenericIntVal("AddItemToContainerLimit", 10000);
        }

        /// <summary>1: bulk jobs commit the review set index per batch; otherwise once at the end.</summary>
        public static int getRSolrCommitStrategy()
        {
            return dmConf.GetGenericIntVal("RSolrCommitStrategy", 0);
        }

        public static bool isSiteEndUser()
        {
            return dmConf.GetGenericBoolVal("SiteEndUser", false);
        }

        /// <summary>The search option flags end-user sites add to every query.</summary>
        public static int getOptions()
        {
            return dmConf.GetGenericIntVal("SiteEndUserSearchOptions", 0);
        }

        public static string getQueryLanguage()
        {
            return dmConf.GetGenericStringVal("QueryLanguage", "en");
        }

        public static bool populateOwnerAsMailBoxOwner()
        {
            return dmConf.GetGenericBoolVal("PopulateOwnerAsMailBoxOwner", false);
        }

        /// <summary>The archive files restores skip, named comma-separated in the settings.</summary>
        public static ArrayList getListofArcFilesTobeSkipped()
        {
            return new ArrayList(dmConf.GetGenericStringVal("ArcFilesToBeSkipped", string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string getWebServerHostName()
        {
            return dmConf.getWebServerHostName(dmConf.getClientName());
        }

        public static string GetWebServerURL()
        {
            return dmConf.GetGenericStringVal("WebServerURL", "http://" + getWebServerHostName() + "/webconsole/api");
        }

        /// <summary>The user's folder for files the web server hands out, created where missing.</summary>
        public static string getWebServerPathForFiles(string userGuid)
        {
            string folder = Path.Combine(dmConf.getRestoreFolderPath(), "WebServerFiles", userGuid);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static TextFileWriter createTextWriter(string userGuid)
        {
            return createTextWriter(userGuid, Guid.NewGuid().ToString() + ".txt", true);
        }

        /// <summary>A writer of a file in the user's folder, opened (appending where append) unless that fails.</summary>
        public static TextFileWriter createTextWriter(string userGuid, string fileName, bool append)
        {
            TextFileWriter writer = new TextFileWriter(getWebServerPathForFiles(userGuid), fileName, Encoding.UTF8);
            try
            {
                writer.openFile(append, false);
                return writer;
            }
            catch (IOException e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("WebUtilities:createTextWriter", e);
                return null;
            }
        }

        /// <summary>A directory provider of the management server (a row of dmSecurity.GetProvider) as domain information.</summary>
        public static DomainInfo GetDomainInfo(DataRow provider, bool includePassword)
        {
            return new DomainInfo
            {
                id = Convert.ToInt32(provider[DM2WebDB.dmSecurity.Columns_GetProviders.PROVIDER_ID.ToString()]),
                domainName = Convert.ToString(provider[DM2WebDB.dmSecurity.Columns_GetProviders.PROVIDER_NAME.ToString()]),
                serviceType = Convert.ToInt32(provider["serviceType"]),
                serviceUserName = Convert.ToString(provider["userName"]),
                servicePassword = includePassword ? Convert.ToString(provider["password"]) : null,
                hostName = Convert.ToString(provider["host"])
            };
        }

        /// <summary>The management server's directory providers; only those with a directory host unless all are asked for.</summary>
        public static DataTable GetProviders(bool includeWithoutHost = true)
        {
            DataTable providers = new DM2WebDB.dmSecurity().GetProviders();
            if (!includeWithoutHost)
                foreach (DataRow row in providers.Select().Where(r => string.IsNullOrEmpty(Convert.ToString(r["host"]))))
                    providers.Rows.Remove(row);
            return providers;
        }

        /// <summary>The providers as domain information; service passwords left out where masked, the local domain (no service type) left out unless asked for.</summary>
        public static List<DomainInfo> GetDomainInfoList(DataTable providers, bool maskPassword, bool includeLocal)
        {
            return providers == null ? new List<DomainInfo>() : providers.Rows.Cast<DataRow>().Select(r => GetDomainInfo(r, !maskPassword))
                .Where(d => includeLocal || d.serviceType > 0).ToList();
        }

        /// <summary>The domains of the directory providers by name.</summary>
        public static Dictionary<string, DomainInfo> GetDomainMap()
        {
            Dictionary<string, DomainInfo> map = new Dictionary<string, DomainInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (DomainInfo d in GetDomainInfoList(GetProviders(false), false, false))
                map[d.domainName] = d;
            return map;
        }

        /// <summary>The provider of the domain, service password included; null where the domain is unknown.</summary>
        public static DomainInfo GetFullDomainInfo(string domainName)
        {
            DataRow provider = new DM2WebDB.dmSecurity().GetProvider(domainName).FirstOrDefault();
            return provider == null ? null : GetDomainInfo(provider, true);
        }

        public static DomainInfo GetDomainItem(string domainName)
        {
            DataRow provider = new DM2WebDB.dmSecurity().GetProvider(domainName).FirstOrDefault();
            return provider == null ? null : GetDomainInfo(provider, false);
        }

        /// <summary>The user's domain filled in from the management server's provider of it; as given where it has none.</summary>
        public static UserDomainItem populateUserDomainInformation(UserDomainItem item, bool includePassword)
        {
            DomainInfo domain = includePassword ? GetFullDomainInfo(item.Domain) : GetDomainItem(item.Domain);
            if (domain != null)
            {
                item.ServiceType = domain.serviceType;
                item.ADServer = domain.hostName;
                item.ServiceUser = domain.serviceUserName;
                item.ServicePass = domain.servicePassword;
                item.UseSecureLDAP = domain.secureLDAP;
            }
            return item;
        }

        /// <summary>The guids of the groups the directory found for the searched user (and of their member groups where asked).</summary>
        public static List<string> getGroupsFromAD(DM2WebLib.Security.Authenticator directory, bool includeMemberGroups)
        {
            IEnumerable<string> guids = (directory.ADUserAndGroupGUIDs ?? string.Empty).Split(';')
                .Concat(includeMemberGroups ? (directory.ADGroupMembersGUIDs ?? string.Empty).Split(';') : Enumerable.Empty<string>());
            return guids.Where(g => g.Length > 0 && !string.Equals(g, directory.ADUserGUID, StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The management server's own user directory (its local users), as a domain.</summary>
        public static DomainInfo GetCSDomainInfo()
        {
            return new DomainInfo { domainName = dmConf.GetGenericStringVal("CommCellName", dmConf.getCommServHostName()), isCS = true };
        }

        /// <summary>The guids of the user's groups, separated by commas.</summary>
        public static string GetUserGroups(string userGuid)
        {
            int authType = 0;
            return new DM2WebDB.dmSecurity().getGroupsForUserAndServiceType(userGuid, ref authType);
        }

        /// <summary>
        /// Connects the UNC share with the user (DOMAIN\user or user) and password (as stored where
        /// isPasswordEncrypted); null, with the reason, where that fails.
        /// </summary>
        public static DM2WebLib.UnManagedWrappers.NetworkConnection MakeConnectionToSharedFolder(string path, string userName, string password,
            bool isPasswordEncrypted, out bool isConnected, out string errorMessage)
        {
            string plainPassword = isPasswordEncrypted ? dmConf.GetDecryptedPassword(password) : password;
            int slash = (userName ?? string.Empty).IndexOf('\\');
            System.Net.NetworkCredential credential = slash < 0 ? new System.Net.NetworkCredential(userName, plainPassword)
                : new System.Net.NetworkCredential(userName.Substring(slash + 1), plainPassword, userName.Substring(0, slash));
            try
            {
                DM2WebLib.UnManagedWrappers.NetworkConnection connection = new DM2WebLib.UnManagedWrappers.NetworkConnection(path, credential);
                isConnected = true;
                errorMessage = string.Empty;
                return connection;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                isConnected = false;
                errorMessage = e.Message;
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("WebUtilities:MakeConnectionToSharedFolder", 1, "Connecting [{0}] as [{1}] failed: {2}", path, userName, e.Message);
                return null;
            }
        }

        /// <summary>Sends the request to the management server's XML interface; its reply read into response, or null where the call fails.</summary>
        public static T invokeAppMgrApi<T>(object request, T response, ref CVGuiMsg.GenericResp resp, HandleXMLReqInterface appMgr, uint messageTag) where T : class
        {
            string reply = appMgr.Invoke(typeof(T).Name, XMLHelper.encode(request), messageTag, ref resp, string.Empty);
            return string.IsNullOrEmpty(reply) ? null : (T)XMLHelper.ReadXml(reply, response);
        }

        /// <summary>The index server a query layer talks to for the engine (under the context path where given).</summary>
        public static Pelvevel.InfoRetrieval.HostInfo mapEngineInfo(CIServer engine, string context)
        {
            return new Pelvevel.InfoRetrieval.HostInfo
            {
                Name = engine.clientName,
                ID = engine.cloudID.ToString(),
                Host = engine.hostName,
                Port = (uint)engine.basePort,
                URL = engine.cIServerURL,
                Context = context
            };
        }
    }
}
