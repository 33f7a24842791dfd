/*
 * Replaces the availability check and the cache-filling step of the online data download flow for
 * OneDrive items. CheckFileAvailable marks every item of each listed datasource readable without
 * touching storage. RestoreFilesToWebCache then raises ExportOneDriveFiles once per datasource
 * with valid files, maps the returned paths back to item ids by file name, records them through
 * UpdateDestinationPath and writes a summary report beside the files. A null or empty returned
 * list yields a count of zero.
 */
using com.pelvevel.biz.restore;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Container = DM2ContentIndexingDataContract.Container;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Live-data export of OneDrive datasources: the files are not on a share, so they are handed
    /// to the subscriber of ExportOneDriveFiles, which writes them to the download folder.
    /// </summary>
    public class OneDriveOnlineDataDownloadManager : OnlineDataDownloadManager
    {
        public event ExportOneDriveFilesEventHandler ExportOneDriveFiles;

        protected override bool CheckFileAvailable(Dictionary<int, DownloadInfo> dsItemList, List<string> unavailFileList, out string FileAvailabilityReport)
        {
            FileAvailabilityReport = "1) File Availability Check Report" + Environment.NewLine;
            // A null or empty dictionary fails the check with only the report header set.
            if (!(dsItemList?.Count > 0))
            {
                return false;
            }

            // Null entries and entries without item lists are skipped; each remaining item is set
            // readable and its datasource marked connected, so validFileCount equals the list
            // size.
            foreach (DownloadInfo dsInfo in dsItemList.Values.Where(t => t?.itemList != null))
            {
                dsInfo.itemList.ForEach(x => x.restoreStatus = (int)DownloadStatus.FileReadable);
                dsInfo.validFileCount = dsInfo.itemList.Count;
                dsInfo.isConnected = true;
                FileAvailabilityReport += string.Format("Datasource: [{0}] {1} OneDrive files{2}", dsInfo.dataSourceId, dsInfo.validFileCount, Environment.NewLine);
            }
            return true;
        }

        protected override int RestoreFilesToWebCache(Container myContainer, Dictionary<int, DownloadInfo> requestedItemList, string destination, string userGuid, string downloadGuid, DateTime start, string report, int totalRequested)
        {
            string function = "OneDriveOnlineDataDownloadManager:RestoreFilesToWebCache";
            Dictionary<string, string> mapIdDestPath = new Dictionary<string, string>();
            string exportReport = "2) File Preparation Report" + Environment.NewLine;

            foreach (DownloadInfo dsInfo in requestedItemList.Values.Where(t => t != null && t.validFileCount > 0))
            {
                ExportOneDriveFilesEventArgs args = new ExportOneDriveFilesEventArgs(dsInfo.itemList, destination);
                // Subscribers fill DownloadRetList with the paths they wrote; a null list counts
                // as none exported.
                ExportOneDriveFiles?.Invoke(this, args);
                List<string> exported = args.DownloadRetList ?? new List<string>();
                LogUtil.getLogger().DebugLvl(function, 10, "Datasource [{0}]: [{1}] of [{2}] OneDrive files exported to [{3}]", dsInfo.dataSourceId, exported.Count, dsInfo.itemList.Count, destination);

                // Exported paths are matched to the items by file name.
                foreach (string path in exported)
                {
                    // Items without an id or already mapped are passed over, so two exported files
                    // with the same name map to two different items. The map is shared across
                    // datasources, and paths that match no item are dropped. Comparison ignores
                    // case and folders, e.g. "C:\dl\Report.PDF" matches item "docs/report.pdf".
                    DM2ContentIndexingDataContract.GResultItem item = dsInfo.itemList.FirstOrDefault(x => !string.IsNullOrEmpty(x.ResultItemID) && !mapIdDestPath.ContainsKey(x.ResultItemID)
                        && string.Equals(Path.GetFileName(x.fileName ?? string.Empty), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        mapIdDestPath.Add(item.ResultItemID, path);
                    }
                }
                exportReport += string.Format("DataSource: [{0}] exported {1} of {2} files{3}", dsInfo.dataSourceId, exported.Count, dsInfo.itemList.Count, Environment.NewLine);
            }

            // UpdateDestinationPath is called only when at least one path matched; its result
            // becomes the success count used by both the summary and the return value.
            int totalValid = mapIdDestPath.Count > 0 ? UpdateDestinationPath(mapIdDestPath, downloadGuid) : 0;

            // Failed items are requested minus prepared, e.g. 10 requested and 7 prepared gives 3
            // failed.
            string summary = "Online Data Export Summary Report" + Environment.NewLine
                + string.Format("Date created: {0}{1}", start.ToString("MM/dd/yyyy HH:mm:ss"), Environment.NewLine)
                + string.Format("Total items requested: {0}{1}", totalRequested, Environment.NewLine)
                + string.Format("Total successfully prepared to be sent items: {0}{1}", totalValid, Environment.NewLine)
                + string.Format("Total failed items: {0}{1}", totalRequested - totalValid, Environment.NewLine);
            // The report name is formed from OnlineDataReportFileName and the download guid; the
            // report joins the result set only if the write left a file.
            string reportPath = Path.Combine(destination, string.Format(OnlineDataReportFileName, downloadGuid));
            WriteToFile(reportPath, GenerateFinalReport(summary, new string[] { report, exportReport }, string.Empty));
            if (File.Exists(reportPath))
            {
                AddReportToDownloadResultSet(downloadGuid, reportPath);
            }
            return totalValid;
        }
    }
}
