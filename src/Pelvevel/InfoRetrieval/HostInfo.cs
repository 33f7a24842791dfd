using System;
using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// One index server a query layer sends its requests to.
    /// </summary>
    public class HostInfo
    {
        public string Name;
        public string ID;
        public string Host;
        public uint Port;
        public string URL;
        public string Context;
        public string BaseContext;
        public bool IsCloud;
        public int SchemaVersion;
        public List<string> Collections;
        public List<KeyValuePair<string, string>> Params;

        /// <summary>
        /// The core's base address: the server's URL (under its context where one is set) when it has one, else host, port and context.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (!String.IsNullOrEmpty(URL))
                {
                    return String.IsNullOrEmpty(Context) ? URL.TrimEnd('/') : URL.TrimEnd('/') + "/" + Context.Trim('/');
                }
                string context = String.IsNullOrEmpty(Context) ? BaseContext ?? "solr" : Context.Trim('/');
                return String.Format("http://{0}:{1}/{2}", Host, Port, context);
            }
        }
    }
}
