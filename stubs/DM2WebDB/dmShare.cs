// Stand-in for the management server's shares table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmShare
    {
        public enum Columns
        {
            zFileName
        }

        /// <summary>Stores the share; its link (the share's URL with the download, token and mode that isValidURL reads) becomes the download's link option, which the completion mails.</summary>
        public void Insert(string downloadId, string emailList, string downloadUrl, string shareId, string message, int type)
        {
            WebDbStore.Insert("share", "downloadId", downloadId, "emails", emailList, "url", downloadUrl, "shareId", shareId, "message", message, "type", type,
                Columns.zFileName.ToString(), WebDbStore.Value("download", dmDownload.Columns.CabPath.ToString(), dmDownload.Columns.DownLoadID.ToString(), downloadId));
            WebDbStore.Upsert("downloadOption", new object[] { "downloadId", downloadId, "option", (int)DM2ContentIndexingDataContract.DownloadOptionId.DownloadLink },
                "value", (downloadUrl ?? string.Empty) + ((downloadUrl ?? string.Empty).Contains("?") ? "&" : "?") + "downloadId=" + downloadId + "&token=" + shareId + "&mode=" + type);
        }

        /// <summary>The shares of the download handed out under the token (share id) for the mode (share type).</summary>
        public DataTable Select(string downloadId, string token, int mode)
        {
            return WebDbStore.ToTable("share", WebDbStore.Select("share", "downloadId", downloadId, "shareId", token, "type", mode), "downloadId", "emails", "url", "shareId", "type", Columns.zFileName.ToString());
        }

        public DataTable SelectSharedFileName(string downloadId)
        {
            return WebDbStore.ToTable("share", WebDbStore.Select("share", "downloadId", downloadId), Columns.zFileName.ToString());
        }
    }
}
