// Stand-in for the management server's container exports table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmContainerExport
    {
        public enum eDMContainerExport
        {
            ExportId,
            Status,
            destPath
        }

        // Exports are containerExport rows: ExportId, containerId (GUID), destPath, date, Status.
        public bool InsertDMDownloadExport(string exportId, string containerId, string destPath, DateTime date, string status)
        {
            WebDbStore.Insert("containerExport", eDMContainerExport.ExportId.ToString(), exportId, "containerId", containerId, eDMContainerExport.destPath.ToString(), destPath, "date", date.ToString("o"), eDMContainerExport.Status.ToString(), status);
            return true;
        }

        public DataTable getReviewSetExportDetails(string containerGuid)
        {
            return WebDbStore.ToTable("containerExport", WebDbStore.Select("containerExport", "containerId", containerGuid), eDMContainerExport.ExportId.ToString(), eDMContainerExport.Status.ToString(), eDMContainerExport.destPath.ToString(), "date");
        }

        public DataTable getAllDestinationPath(string containerGuid)
        {
            return WebDbStore.ToTable("containerExport", WebDbStore.Select("containerExport", "containerId", containerGuid), eDMContainerExport.destPath.ToString());
        }

        public object getReviewSetExportStatus(string exportId, string containerId)
        {
            return WebDbStore.Select("containerExport", "containerId", containerId).Where(e => string.IsNullOrEmpty(exportId) || WebDbStore.Str(e, eDMContainerExport.ExportId.ToString()) == exportId)
                .Select(e => WebDbStore.Str(e, eDMContainerExport.Status.ToString())).FirstOrDefault();
        }

        public object getDestinationPath(string exportId)
        {
            return WebDbStore.Value("containerExport", eDMContainerExport.destPath.ToString(), eDMContainerExport.ExportId.ToString(), exportId);
        }

        public void updateExportStatus(string exportId, string status)
        {
            WebDbStore.Update("containerExport", new object[] { eDMContainerExport.ExportId.ToString(), exportId }, eDMContainerExport.Status.ToString(), status);
        }

        /// <summary>Deletes the exports whose destination paths are listed (separated by ';').</summary>
        public bool DeleteFilePath(string semiFileList)
        {
            foreach (string path in semiFileList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                WebDbStore.Delete("containerExport", eDMContainerExport.destPath.ToString(), path);
            return true;
        }

        /// <summary>The GUID of the container a download (by id) was made from, with the download's attribute and export detail.</summary>
        public static string GetContainerGuidForExport(string downloadId, ref int attribute, ref string exportDetail)
        {
            Dictionary<string, string> d = WebDbStore.Find("download", dmDownload.Columns.DownLoadID.ToString(), downloadId) ?? WebDbStore.Find("download", dmDownload.Columns.DownLoadSetID.ToString(), downloadId);
            if (d == null)
                return null;
            attribute = WebDbStore.Int(d, dmDownload.Columns.Attribute.ToString());
            exportDetail = WebDbStore.Str(d, dmDownload.Columns.Description.ToString());
            return WebDbStore.Str(d, dmDownload.Columns.containerGuid.ToString());
        }

        public static string GetContainerGuidForExport(int downloadSetId, ref int attribute, ref string exportDetail)
        {
            return GetContainerGuidForExport(downloadSetId.ToString(), ref attribute, ref exportDetail);
        }
    }
}
