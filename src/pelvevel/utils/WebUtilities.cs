using System;
using System.Collections;
using System.IO;
using System.Text;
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
    }
}
