// Stand-in for the native recall interface's channel to the media agents holding archived items: an archived item is the file
// <archive file id>_<offset> of the archive folder (the ArchiveFolder the start puts in the environment); an unknown item fails.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Pelvevel.Messaging.RecallService
{
    internal class MediaAgentRecallService : IRecallService, IRetrieveResult, IRestoreResult
    {
        private const int NoMediaAgentError = 1004;

        public string CacheItemPath { get; private set; }

        public string CachePrimaryItemPath { get; private set; }

        public string RestoredItemId { get; private set; }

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

        /// <summary>Copies the item into the destination folder (a "cache*original" destination also to the original path) under its ItemName.</summary>
        public IRetrieveResult Retrieve(string url, string destinationPath, string userGuid)
        {
            RecallParameter parameter = ParseParameter(url);
            string item = Item(url, parameter), cache = destinationPath.Split('*')[0];
            Directory.CreateDirectory(cache);
            CachePrimaryItemPath = CacheItemPath = Path.Combine(cache, parameter.ItemName ?? Path.GetFileName(item));
            File.Copy(item, CacheItemPath, true);
            if (destinationPath.Contains('*'))
            {
                CacheItemPath = destinationPath.Substring(destinationPath.IndexOf('*') + 1);
                Directory.CreateDirectory(Path.GetDirectoryName(CacheItemPath));
                File.Copy(item, CacheItemPath, true);
            }
            return this;
        }

        /// <summary>The item is restored where it was archived from: answers a new restored item id.</summary>
        public IRestoreResult Restore(string url)
        {
            Item(url, ParseParameter(url));
            RestoredItemId = Guid.NewGuid().ToString();
            return this;
        }

        private static string Item(string url, RecallParameter parameter)
        {
            string item = Path.Combine(Environment.GetEnvironmentVariable("ArchiveFolder") ?? string.Empty, parameter.AFileNumber + "_" + parameter.AFileOffset);
            if (File.Exists(item))
                return item;
            InvalidOperationException e = new InvalidOperationException("The archive holds no item of [" + url + "]");
            e.Data["ErrorCode"] = NoMediaAgentError;
            throw e;
        }
    }
}
