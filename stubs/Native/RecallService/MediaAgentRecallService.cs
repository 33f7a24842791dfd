// Stand-in for the native recall interface's channel to the media agents holding archived items (other machines): URLs are read, every recall fails.
using System;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Pelvevel.Messaging.RecallService
{
    internal class MediaAgentRecallService : IRecallService
    {
        private const int NoMediaAgentError = 1004;

        /// <summary>Reads the URL's query parameters (name=value, names as RecallParameter's properties, any case).</summary>
        public RecallParameter ParseParameter(string url)
        {
            RecallParameter parameter = new RecallParameter();
            string query = url.Contains('?') ? url.Substring(url.IndexOf('?') + 1) : url;
            foreach (string pair in query.Split('&').Where(p => p.Contains('=')))
            {
                string name = WebUtility.UrlDecode(pair.Substring(0, pair.IndexOf('=')));
                PropertyInfo property = typeof(RecallParameter).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null)
                    property.SetValue(parameter, Convert.ChangeType(WebUtility.UrlDecode(pair.Substring(pair.IndexOf('=') + 1)), property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return parameter;
        }

        public IRetrieveResult Retrieve(string url, string destinationPath, string userGuid)
        {
            throw Unreachable(url);
        }

        public IRestoreResult Restore(string url)
        {
            throw Unreachable(url);
        }

        private static InvalidOperationException Unreachable(string url)
        {
            InvalidOperationException e = new InvalidOperationException("No media agent is reachable to recall the item of [" + url + "]");
            e.Data["ErrorCode"] = NoMediaAgentError;
            return e;
        }
    }
}
