using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// One search engine a federated search runs on: its hosts, account and the query it is sent.
    /// </summary>
    public class IRContextInfo
    {
        public enum SearchType
        {
            FAST,
            XMLFql
        }

        public SearchType IRSearchType;
        public string Identifier;
        public string HostType;
        public Credentials AccessInfo;
        public int ClientID;
        public string ClientName;
        public string RawQuery;
        public List<HostInfo> QueryHosts = new List<HostInfo>();

        public IRContextInfo(SearchType type)
        {
            IRSearchType = type;
        }

        public void AddQueryHost(HostInfo host)
        {
            QueryHosts.Add(host);
        }
    }
}
