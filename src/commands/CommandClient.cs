/*
 * Keeps live connections from the web server to a set of registered proxy servers and pushes
 * command payloads to every one of them. Proxies register themselves in the RTC_SERVER_URL setting
 * as "url-filetime" entries joined by ';'. Connect reads that list and splits it into active and
 * inactive servers by age, drops inactive connections, opens missing ones with per-host
 * credentials, and caches each client under a key built from its URL. Send then uses the cached
 * clients and raises CommandException unless every active server accepted the call, so Connect
 * must run before Send. The comparer sorts search groups with selected ones first, then by record
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CvRTCClient;
using DM2ContentIndexingMsg;
using DM2WebLib;
using System.Net;
using pelvevel.utils;
using DM2WebDB;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.commands
{
    /// <summary>
    /// Connections live in CacheImpl rather than on the instance, so each method here finds a
    /// client only through its proxy URL key.
    /// </summary>
    public class CommandClient
    {
        /// <summary>
        /// Controller and method names passed to the remote side; the same controller name is used
        /// when connecting and when sending.
        /// </summary>
        private const string controllerName = "Command";
        private const string methodName = "NewCommand";

        /// <summary>
        /// Plain proxy URLs without timestamps, set by Connect and read by Send; it stays null
        /// until Connect has run.
        /// </summary>
        private HashSet<string> activeServers;
        /// <summary>
        /// Static, so RegisterProxy calls from every instance in the process are serialized around
        /// the read-modify-write of the setting.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// Keys are lowercased host names from GetCredentials; RTCConnect looks up the proxy's host
        /// here.
        /// </summary>
        Dictionary<string, NetworkCredential> credentials = new Dictionary<string, NetworkCredential>();
        public CommandClient()
        {
            // ServicePointManager is process-wide, so this callback applies to every HTTPS request
            // in the process, not only to proxy connections.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
        }
        public bool Connect(string token)
        {
            // Credentials are reloaded on each Connect, before the parallel connects below read
            // the field.
            credentials = GetCredentials();

            HashSet<string> inactiveServers = null;
            this.activeServers = this.GetActiveRTCServers(out inactiveServers);

            //Disconnect all the inactive proxies.
            Parallel.ForEach(inactiveServers, (inactiveproxy) =>
            {
                // Disconnecting also removes the cache entry, so a proxy that becomes active again
                // gets a fresh connection.
                this.DisconnectClient(inactiveproxy);
            });

            Parallel.ForEach(this.activeServers, (proxy) =>
            {
                // Only proxies without a cached client are connected, so repeated Connect calls
                // reuse live connections.
                if (this.GetConnection(proxy) == null)
                {
                    // An anonymous object is passed because RTCConnect takes a dynamic argument
                    // and reads proxyServer and loginToken by name.
                    this.RTCConnect(new
                    {
                        proxyServer = proxy,
                        loginToken = token,
                    });
                }
            });
            // This is true whenever any proxy is active, even if every connection attempt above
            // failed, because RTCConnect logs errors and does not rethrow.
            return this.activeServers.Count > 0;
        }

        public void Send(string token, string data)
        {
            int count = 0;

            // Servers with no cached client are skipped and count as failures in the check below.
            foreach (var proxy in this.activeServers)
            {
                var rtcClient = this.GetConnection(proxy);
                if (rtcClient != null)
                {
                    GlobalInitializer.getLogger().DebugLvl("CommandClient:Send", (int)Logger.logLevel.minimální_debug,
                        "WebServer invoking call on RTC Server {0} !!!", proxy);
                    try
                    {
                        rtcClient.Send(controllerName, methodName, token, data);
                        // Counted only when Send returns without throwing; an exception is logged
                        // and the loop continues with the next proxy.
                        count++;
                    }
                    catch (Exception ex)
                    {
                        GlobalInitializer.getLogger().logException("CommandClient:Send", ex);
                    }
                }
            }

            // With no active servers, 0 equals 0 and nothing is thrown. With 3 active servers and
            // 2 successes, the message reads "2 out of 3" and the exception is raised after all
            // proxies have been tried.
            if (count != this.activeServers.Count)
            {
                string msg = $"Dispatch commands to proxy {count} out of {this.activeServers.Count} succeeded";
                GlobalInitializer.getLogger().DebugLvl("CommandClient:Send", (int)Logger.logLevel.normální_debug, msg);
                throw new CommandException(11733, msg);
            }
        }
        public void conn_OnConnected(String endPoint)
        {
            GlobalInitializer.getLogger().debugLvl((int)Logger.logLevel.normální_debug, "WebServer connected to RTC Server {0} ", endPoint);
        }

        public void client_OnDisconnected(string endPoint)
        {
            GlobalInitializer.getLogger().debugLvl((int)Logger.logLevel.normální_debug, "Webserver disconnected from RTC Server {0}", endPoint);
            // AutoReconnect is off, so dropping the cache entry is what lets the next Connect open
            // a new connection to this endpoint.
            this.RemoveConnectionCache(endPoint);
        }
        /// <summary>
        /// Register the URL of the system that received JOB Completed Message from CommServe. We will use this to open
        /// a persistent channel that stays open between the proxy and web server to communicate live action. 
        /// e.g. using the selenium scripts, web server can tell the proxy to start indexing for certain client and agent. 
        /// User requested a index. Proxy should rather call web server each time to find out which proxies to connect. 
        /// Similarly, it can come handy in other scenarios like scaling up proxies.so don't keep it static.
        /// 
        /// We append a timestamp so that we can age this entry and remove if we dont receive a signal for a particular time.
        /// </summary>
        /// <param name="proxyURL"></param>
        public void RegisterProxy(string proxyURL)
        {
            lock (syncObj)
            {
                // The new value is built as the other entries, each followed by ';', then this
                // proxy's entry with a fresh timestamp last.
                StringBuilder sb = new StringBuilder();
                
                var obj = new dmSetting().GetSetting("RTC_SERVER_URL");
                if (obj != null)
                {
                    var proxyURLs = obj.ToString();
                    if (!string.IsNullOrEmpty(proxyURLs))
                    {
                        var proxies = proxyURLs.Split(';').ToList();
                        // The match is a case-insensitive prefix test on the stored "url-filetime"
                        // entry, so a proxy's earlier registration is replaced and not duplicated.
                        var index = proxies.FindIndex(url => url.StartsWith(proxyURL, StringComparison.InvariantCultureIgnoreCase));
                        if (index == -1)
                        {
                            sb.Append(proxyURLs);
                            sb.Append(';');
                        }
                        else
                        {
                            proxies.RemoveAt(index);
                            if (proxies.Count > 0)
                            {
                                sb.Append(string.Join(";", proxies.ToArray()));
                                sb.Append(';');
                            }
                        }
                    }
                }
                // The timestamp is a UTC file time, which GetActiveRTCServers parses back after
                // the last '-' to age the entry.
                sb.AppendFormat(string.Format("{0}-{1}", proxyURL, DateTime.UtcNow.ToFileTimeUtc()));
                GlobalInitializer.getLogger().DebugLvl("CommandClient:RegisterProxy", (int)Logger.logLevel.minimální_debug,
                    "Updating DMSetting with valid proxies [{0}]", sb.ToString());
                new dmSetting().Insert("RTC_SERVER_URL", sb.ToString());
            }
        }

        private void AddConnectionCache(string proxy, IRTCClient rtcClient)
        {
            // No expiration is set, so an entry stays until RemoveConnectionCache runs from
            // DisconnectClient or the disconnect handler.
            CacheImpl.AddWithNoExpiration($"RTC_SERVER_CONNECTION_{proxy}", rtcClient);
        }

        private IRTCClient GetConnection(string proxy)
        {
            IRTCClient rtcClient = null;
            var cachedObject = CacheImpl.Get($"RTC_SERVER_CONNECTION_{proxy}");
            if (cachedObject != null)
            {
                // The "as" cast yields null for a cached object of another type, which callers
                // treat the same as no connection.
                rtcClient = cachedObject as IRTCClient;
            }
            return rtcClient;
        }

        private void RemoveConnectionCache(string proxy)
        {
            CacheImpl.Remove($"RTC_SERVER_CONNECTION_{proxy}");
        }

        private void DisconnectClient(string proxy)
        {
            IRTCClient rtcClient = this.GetConnection(proxy);
            if (rtcClient != null)
            {
                GlobalInitializer.getLogger().debugLvl((int)Logger.logLevel.normální_debug, "WebServer disconnecting  RTC Server {0} !!!", proxy);
                try
                {
                    rtcClient.Disconnect();
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().logException("Disconnect", ex);
                }
            }
            // The cache entry is removed even when there was no client or Disconnect threw.
            this.RemoveConnectionCache(proxy);
        }
        /// <summary>
        /// get the list of proxies that have called webserver in the last N hours
        /// this is to figure out which connections to close and which proxies
        /// to connect to since we were notified about a new command fro a proxy (c.proxyurl)
        /// </summary>
        /// <returns></returns>
        private HashSet<string> GetActiveRTCServers(out HashSet<string> inactiveServers)
        {
            // Active holds plain URLs used as connection keys. Inactive holds URLs of expired
            // entries, but the whole entry string for malformed ones.
            HashSet<String> activeServers = new HashSet<string>();
            inactiveServers = new HashSet<string>();
            try
            {
                var obj = new dmSetting().GetSetting("RTC_SERVER_URL");
                if (obj == null)
                {
                    // We did not get registration from any of the proxy
                    throw new Exception("No proxies registered with webserver yet!");
                }
                var allProxies = obj.ToString();

                var obj1 = new dmSetting().GetSetting("RTC_SERVER_INACTIVE_AFTER_X_HOURS");
                // The default is 24 hours when the setting is absent. The reset below is needed
                // because a failed TryParse writes 0 to magicHours.
                double magicHours = 24.0;
                bool hasUpdatedProxies = false;
                var validProxies = new HashSet<string>();
                // If the hours setting is missing, its check is skipped and the default stays in
                // place.
                if (obj1 != null && !double.TryParse(obj1.ToString(), out magicHours))
                {
                    magicHours = 24.0;
                }
                if (String.IsNullOrEmpty(allProxies))
                {
                    throw new Exception("No proxies registered with webserver yet!");
                }
                // A trailing ';' yields an empty entry with no '-', which is put in the inactive
                // set and triggers a rewrite of the setting without it.
                foreach (var proxy in allProxies.Split(';').ToList())
                {
                    // LastIndexOf is used because URLs can contain '-' themselves; only the part
                    // after the last one is the timestamp.
                    int index = proxy.LastIndexOf('-');

                    if (index == -1)
                    {
                        GlobalInitializer.getLogger().DebugLvl("Commands:GetActiveRTCServers", (int)Logger.logLevel.normální_debug,
                            "Incorrect registration of proxy detected... igoring proxy {0}", proxy);
                        inactiveServers.Add(proxy);
                        hasUpdatedProxies = true;
                        continue;
                    }


                    string proxyURL = proxy.Substring(0, index);
                    // A suffix that is not a number throws here, and the outer catch returns the
                    // sets collected so far without rewriting the setting.
                    Int64 fileTime = Int64.Parse(proxy.Substring(index + 1));

                    // For example, with magicHours 24 an entry registered 30 hours ago gives hours
                    // = 30, so it is treated as inactive.
                    double hours = (DateTime.UtcNow - DateTime.FromFileTimeUtc(fileTime)).TotalHours;
                    if (hours > magicHours)
                    {
                        //we havent heard from this proxy in magicHours. Don't assume it is active.
                        GlobalInitializer.getLogger().DebugLvl("Commands:GetActiveRTCServers", (int)Logger.logLevel.normální_debug,
                            "Inactive proxy detected URL:{0} " +
                            "  Current UTC Time:{1} Registered UTC Time:{2}" +
                            "  ElapsedHours:{3} InactiveProxyHoursSetting: {4} ... ignoring proxy ",
                            proxyURL, DateTime.UtcNow, DateTime.FromFileTimeUtc(fileTime), hours, magicHours);
                        inactiveServers.Add(proxyURL);
                        hasUpdatedProxies = true;
                        continue;
                    }

                    // The full entry with its timestamp is kept, so rewriting the setting
                    // preserves the registration times of live proxies.
                    validProxies.Add(proxy);
                    activeServers.Add(proxyURL);
                }

                if (hasUpdatedProxies)
                {
                    string validProxyList = string.Empty;
                    if (validProxies.Count > 0)
                    {
                        validProxyList = string.Join(";", validProxies.ToArray());
                    }
                    GlobalInitializer.getLogger().DebugLvl("Commands:GetActiveRTCServers", (int)Logger.logLevel.minimální_debug,
                        "Updating DMSetting with valid proxies [{0}]", validProxyList);
                    // The setting is rewritten only when some entry was dropped, and it becomes an
                    // empty string when none remain.
                    new dmSetting().Insert("RTC_SERVER_URL", validProxyList);
                }

                if (activeServers.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Commands:GetActiveRTCServers", (int)Logger.logLevel.normální_debug,
                        "No active proxies found to notify about new commands!!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including the "no proxies" ones above, are only logged. The caller
                // always gets a set back, possibly empty, and an empty inactive set.
                GlobalInitializer.getLogger().logException("Commands:GetActiveRTCServers", ex);
            }
            return activeServers;
        }

        private bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when the platform found no policy errors at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private void RTCConnect(dynamic o)
        {
            try
            {
                string proxy = o.proxyServer;
                string serverToken = o.loginToken;
                IRTCClient rtcClient = RTCClient.Create(
                                                proxy,
                                                GlobalInitializer.getLogger().Logger);

                // With automatic reconnect off, a dropped connection is noticed through
                // OnDisconnected and reopened by a later Connect.
                rtcClient.AutoReconnect = false;
                rtcClient.OnConnected += this.conn_OnConnected;
                rtcClient.OnDisconnected += this.client_OnDisconnected;

                string domain = CmdUtils.GetDomainInfo(proxy);
                NetworkCredential defaultCredential = CredentialCache.DefaultNetworkCredentials;
                string hostName = domain;
                // The credential key is the first label, lowercased. For example, domain
                // "Srv01.corp.local" gives hostName "srv01", and the full domain is tried next as
                // it stands.
                int index = domain.IndexOf('.');
                if (index != -1)
                {
                    hostName = domain.Substring(0, index).ToLower();
                }

                if (credentials.ContainsKey(hostName))
                {
                    GlobalInitializer.getLogger().DebugLvl("CommandClient:RTCConnect", (int)Logger.logLevel.minimální_debug,
                        "Using credential of {0} to connect to proxy.", hostName);
                    defaultCredential = credentials[hostName];
                }
                else if(credentials.ContainsKey(domain))
                {
                    GlobalInitializer.getLogger().DebugLvl("CommandClient:RTCConnect", (int)Logger.logLevel.minimální_debug,
                        "Using credential of {0} to connect to proxy.", domain);
                    defaultCredential = credentials[domain];
                }
                else
                {
                    // When neither key matches, the process's default network credentials are
                    // used.
                    GlobalInitializer.getLogger().debugLvl((int)Logger.logLevel.normální_debug,
                        "Failed to find credentials to connect to proxy.. Using default credentials...");
                }

                CredentialCache credentialCache = new CredentialCache();
                // The credential is registered for NTLM against the proxy's own URI only.
                credentialCache.Add(new Uri(proxy), "NTLM", defaultCredential);

                rtcClient.Credentials = credentialCache;

                rtcClient.Headers.Add("Cookie2", serverToken);
                // A fixed userguid value goes in the query string for every connection.
                rtcClient.QueryString.Add("userguid", "ffffffff-ffff-ffff-ffff-ffffffffffff");
                GlobalInitializer.getLogger().debugLvl((int)Logger.logLevel.minimální_debug, "Connecting to RTC Server {0} ", proxy);
                rtcClient.Connect(controllerName);
                // Only a client whose connect status is OK is cached. Otherwise it is not stored,
                // so the next Connect tries this proxy again.
                if (rtcClient.ConnectStatus == HttpStatusCode.OK)
                {
                    GlobalInitializer.getLogger().debugLvl((int)Logger.logLevel.normální_debug, "Successfully Connected to RTC Server {0} ", proxy);

                    this.AddConnectionCache(proxy, rtcClient);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so one failing proxy does not stop the
                // parallel loop in Connect.
                GlobalInitializer.getLogger().logException("CommandClient:RTCConnect", ex);
            }
        }

        private Dictionary<string, NetworkCredential> GetCredentials()
        {
            GlobalInitializer.getLogger().DebugLvl("CommandClient:GetCredentials", (int)Logger.logLevel.minimální_debug,
                "Getting credentials for all connected domains");
            var domainInfoList = WebUtilities.GetDomainInfoList(WebUtilities.GetProviders(false), false, false);
            Dictionary<string, NetworkCredential> domain2Credentials = new Dictionary<string, NetworkCredential>();
            foreach (var domainInfo in domainInfoList)
            {
                if (domainInfo != null)
                {
                    var hostName = domainInfo.hostName?.ToLower();
                    // Host names are lowercased to match the lookup in RTCConnect. When two
                    // domains report the same host, only the first one's credential is kept.
                    if (!string.IsNullOrEmpty(hostName) && !domain2Credentials.ContainsKey(hostName))
                    {
                        domain2Credentials.Add(hostName,
                            new NetworkCredential(domainInfo.serviceUserName,
                            CmdUtils.ToSecure(dmConf.GetDecryptedPassword(domainInfo.servicePassword)),
                            domainInfo.domainName));
                        GlobalInitializer.getLogger().DebugLvl("CommandClient:GetCredentials", (int)Logger.logLevel.minimální_debug,
                            "Adding credentials for host {0} ", hostName);
                    }
                }
            }
            return domain2Credentials;
        }
    }

    /// <summary>
    /// Carries a numeric code next to the message; Send raises it with code 11733 when a dispatch
    /// is partial.
    /// </summary>
    public class CommandException : System.Exception
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }

        public CommandException(int code, string msg) : base(msg)
        {
            this.errorCode = code;
            // The message is kept both as the base exception message and in errorMessage.
            this.errorMessage = msg;
        }
    }
}
