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

        public void Insert(string downloadId, string emailList, string downloadUrl, string shareId, string message, int type)
        {
            WebDbStore.Insert("share", "downloadId", downloadId, "emails", emailList, "url", downloadUrl, "shareId", shareId, "message", message, "type", type,
                Columns.zFileName.ToString(), WebDbStore.Value("download", dmDownload.Columns.CabPath.ToString(), dmDownload.Columns.DownLoadID.ToString(), downloadId));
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
