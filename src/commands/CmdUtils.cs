/*
 * Works out the DNS domain of a server and picks matching stored service credentials for it.
 * GetCredential calls GetDomainInfo, then walks the configured domain list and turns the first
 * entry whose host name is a prefix of that domain into a NetworkCredential. The stored password
 * is decrypted and passed through ToSecure on the way. GetCredential returns null when no entry
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using DM2ContentIndexingMsg;

using DM2WebLib;
using XmlManagedMsg;

namespace com.pelvevel.biz.commands
{
    public class CmdUtils
    {
        public static string GetDomainInfo(string server)
        {
            GlobalInitializer.getLogger().DebugLvl("CmdUtils:GetDomainInfo", 2, "GetDomainInfo entered with server {0}  ",new object[] { server});
            // An empty server means the local machine. Otherwise server must be an absolute URI or
            // UNC path, because new Uri throws on relative text, and only its host part is kept.
            string serverToUse = string.IsNullOrEmpty(server) ? "localhost" : new Uri(server).DnsSafeHost;
            
            //Following is for the cases where serverToUse is given as "machine.domain" as opposed to "machine"
            serverToUse = System.Net.Dns.GetHostEntry(serverToUse).HostName;

            string domainInfo = string.Empty;
            // The domain is everything after the first dot of the resolved host name, lower-cased;
            // for example, a host resolved as a.b.c yields b.c.
            int i = serverToUse.IndexOf('.');
            if (i != -1)
            {
                domainInfo = serverToUse.Substring(i + 1).ToLower();
            }
            else
            {
                // Usually the above logic will resolve the FQDN name. In some non standard cases
                // we might not be able to enumerate the same hence trying to find a domain thru
                // ip global host configuration
                domainInfo = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            GlobalInitializer.getLogger().DebugLvl("CmdUtils:GetDomainInfo", 2, "domain information of host {0}  is {1}  ", new object[] { serverToUse,domainInfo});
            return domainInfo;
        }


        public static NetworkCredential GetCredential(string server)
        {
            string domainInfo = GetDomainInfo(server);
            List<DomainInfo> domainList = WebUtilities.GetDomainInfoList(WebUtilities.GetProviders(false), false, false);
            NetworkCredential nc = null;
            foreach (DomainInfo domain in domainList)
            {
                if (domain == null)
                    continue;
                string domainName = domain.hostName.ToLower();
                // Matching is a case-insensitive prefix test, so a stored host name b matches the
                // domain b.c. The first match in list order wins and later entries are never
                // looked at.
                if (!string.IsNullOrEmpty(domainName) && domainInfo.StartsWith(domainName, StringComparison.OrdinalIgnoreCase))
                {
                    GlobalInitializer.getLogger().DebugLvl("GetCredential", 2, "Found domain {0} using credential of user {1}  ", new object[] { domainName , domain.serviceUserName});
                    nc = new NetworkCredential(domain.serviceUserName, ToSecure(dmConf.GetDecryptedPassword(domain.servicePassword)), domain.domainName);
                    break;
                }
            }
            return nc;
        }

        /// <summary>
        /// Copies the characters one by one into a new SecureString. Null or empty input yields an
        /// empty, still writable SecureString rather than null.
        /// </summary>
        public static SecureString ToSecure(string current)
        {
            SecureString stemp = new SecureString();
            if(!string.IsNullOrEmpty(current))
            {
                foreach (char c in current.ToCharArray())
                {
                    stemp.AppendChar(c);
                }
            }

            return stemp;
        }
    }
}
