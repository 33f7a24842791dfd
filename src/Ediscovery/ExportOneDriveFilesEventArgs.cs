/*
 * Holds an export request for OneDrive result items: the file list and destination path are set
 * once by the constructor, and DownloadRetList stays null until a handler assigns it.
 */
using System.Collections.Generic;
using Microsoft.VisualBasic;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    public class ExportOneDriveFilesEventArgs
    {
        public List<GResultItem> FileList { get; private set; }
        public string DestinationPath { get; private set; }
        public List<string> DownloadRetList { get; set; }

        public ExportOneDriveFilesEventArgs(List<GResultItem> filelist, string destinationPath)
        {
            FileList = filelist;
            DestinationPath = destinationPath;
        }
    }
}
