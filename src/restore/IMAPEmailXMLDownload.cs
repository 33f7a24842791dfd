/*
 * Derives a job status for one download record and writes Failed back to that record when it finds
 * a dead worker process or a failed zip step. It reads the record's status and process id and maps
 * each known download status to a job status. While the record is still pending, it checks whether
 * the recorded process is still a w3wp process. While zipping, it defers to RunningZip.
 */
using System;
using System.Data;
using System.Diagnostics;
using DM2ContentIndexingDataContract;
using DM2WebDB;

namespace com.pelvevel.biz.restore
{
    public class IMAPEmailXMLDownload : EmailXMLDownload
    {
        public IMAPEmailXMLDownload(string userGUID) : base(userGUID)
        {
        }

        /// <summary>
        /// Throws when the table has no rows. Any download status not matched below returns
        /// default(EJobStatus).
        /// </summary>
        public override EJobStatus GetAndUpdateDownloadStatus(string downloadId)
        {
            const string methodName = nameof(IMAPEmailXMLDownload) + ":"+ nameof(GetAndUpdateDownloadStatus);
            
            var status = default(EJobStatus);               // initial status
            
            var objDMDownload = new dmDownload();
            
            // Creating acts as a "nothing to write" marker; only a change to Failed triggers the
            // update in the finally block.
            var statusToUpdate = EDMDownloadStatus.Creating;
            
            var dtDMDownload =
                objDMDownload.Select(UserGUID, downloadId, string.Empty, EDMAttribute.NONE);

            if (dtDMDownload?.Rows?.Count == 0)
            {
                throw new Exception($"Found no record for this download Id: [{downloadId}]");
            }

            // Only the first row is read if several match.
            var downloadStatus = dtDMDownload.Rows[0]
                .Field<int>(dmDownload.Columns.downloadStatus.ToString());

            var processId = dtDMDownload.Rows[0]
                .Field<int>(dmDownload.Columns.downloadProcessId.ToString());
            
            Logger.DebugLvl(methodName, 5, 
                $"Download status : [{downloadStatus}]. DownloadID: [{downloadId}]");

            try
            {
                switch (downloadStatus)
                {
                    case (int)EDMDownloadStatus.Completed:
                        status = EJobStatus.Completed;
                        break;

                    // Completed is matched before this guard. Any other value below Zipping counts
                    // as still being created.
                    case int pendingStatus when pendingStatus < (int)EDMDownloadStatus.Zipping:
                        {
                            status = EJobStatus.Creating;
                            if (processId > 0)
                            {
                                Process process = null;
                                try
                                {
                                    // GetProcessById throws ArgumentException when no process has
                                    // that id. The empty catch leaves process null, so the code
                                    // goes on to treat the download as failed.
                                    process = Process.GetProcessById(processId);
                                }
                                catch (ArgumentException)
                                {
                                }
                                // A live w3wp process means the download is still in progress, so
                                // this break leaves status at Creating and writes nothing.
                                if (process != null && process.ProcessName.Equals("w3wp", StringComparison.OrdinalIgnoreCase))
                                    break;

                                Logger.Error(methodName, "Web Service process serving download request with id [" + downloadId + "] is either killed/crashed!");

                                status = EJobStatus.Failed;
                                statusToUpdate = EDMDownloadStatus.Failed;
                            }
                            break;
                        }
                    case (int)EDMDownloadStatus.Zipping:
                        {
                            // A default result from RunningZip is treated as failure. Any other
                            // result is reported as Creating.
                            if ((status = RunningZip("DM2ZipFiles.exe", downloadId)) == default(EJobStatus))
                            {
                                statusToUpdate = EDMDownloadStatus.Failed;
                                status = EJobStatus.Failed;
                                break;
                            }

                            status = EJobStatus.Creating;
                            break;
                        }
                    case (int)EDMDownloadStatus.Failed:
                        status = EJobStatus.Failed;
                        break;
                    case (int)EDMDownloadStatus.Expired:
                        status = EJobStatus.Expired;
                        break;
                    case (int)EDMDownloadStatus.ExpiringSoon:
                        status = EJobStatus.ExpiringSoon;
                        break;
                }
            }
            finally
            {
                // Runs even when RunningZip throws, so a Failed decision already made is still
                // saved.
                if (statusToUpdate != EDMDownloadStatus.Creating)
                {
                    objDMDownload.UpdateDownloadStatus(downloadId, (int)statusToUpdate);
                }
            }
            return status;
        }
    }
}
