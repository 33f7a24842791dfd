/*
 * Serializable record for one downloadable file entry, whose setters keep display text in step
 * with raw values. Setting CreateTime fills CreateTimeStr, which in turn rewrites DownloadName.
 * Setting FileSizeKB fills FileSizeStr, and setting FileType fills FileTypeStr and Image. Because
 * these setters overwrite their targets, assign the raw values first and any custom display text
 * afterwards. Status alone decides DownloadEnabled.
 */
using System;
using DM2WebLib;

namespace DM2WebDBObjects
{
    /// <summary>
    /// Summary description for MyDownload.
    /// </summary>
    /// 
    [Serializable]
    public class MyDownload
    {
        #region declares

        private string imageURL;
        private string downloadID;
        private string downloadName;
        private string destinationPath;

        private string fileTypeStr;
        private string fileSizestr;

        private int fileType;
        private ulong fileSizeKB;
        private DateTime createTime;
        private string createTimeStr;
        private int restoreJobID;
        /// <summary>
        /// Starts at 0, so a freshly built object has DownloadEnabled false.
        /// </summary>
        private int _status;

        //  Holds the dummy string where we cannot afford to pass null to asynchronous call back
        private string dummyString = "Click Here";
        /// <summary>
        /// Default icon path for the delete action, kept unless DelImage is assigned.
        /// </summary>
        private string delImageURL = "~/images/downlddelete.gif";


        #endregion

        #region Getters and Setters
        public MyDownload()
        {
        }


        public string DownloadID
        {
            get { return downloadID; }
            set { downloadID = value; }
        }

        public string DestinationPath
        {
            get { return destinationPath; }
            set { destinationPath = value; }
        }

        public string DownloadName
        {
            get { return downloadName; }
            set { downloadName = value; }
        }
        public DateTime CreateTime
        {
            get { return createTime; }
            // Assigns through the CreateTimeStr property rather than the field, so DownloadName is
            // rebuilt as well; the text uses DateTime's default current-culture format.
            set
            {
                createTime = value;
                CreateTimeStr = createTime.ToString();
            }
        }
        public string CreateTimeStr
        {
            get
            {
                return createTimeStr;
            }

            // Every assignment, whether direct or coming from CreateTime, replaces DownloadName: a
            // value T makes it read "Click to download CAB created on T".
            set
            {
                createTimeStr = value;
                DownloadName = "Click to download CAB created on " + createTimeStr;
            }
        }

        public ulong FileSizeKB
        {
            get { return fileSizeKB; }
            // The stored figure is in KB and is multiplied by 1024 before Utilities.getSizeString
            // formats it, so 2 KB is passed as 2048. FileSizeStr can still be overwritten
            // afterwards.
            set
            {
                fileSizeKB = value;
                fileSizestr = Utilities.getSizeString(fileSizeKB * 1024);
            }
        }

        public int RestoreJobID
        {
            get { return restoreJobID; }
            set { restoreJobID = value; }
        }

        public int FileType
        {
            get { return fileType; }
            // Only the value 1 selects the PST text and PST icon. Every other value, including 0
            // and negatives, gives CAB: for example, FileType = 3 yields FileTypeStr "CAB" and the
            // CAB image.
            set
            {
                fileType = value;
                fileTypeStr = ((fileType == 1) ? "PST" : "CAB");
                Image = ((fileType == 1) ? "~/images/PST_Downloaded.gif" : "~/images/CAB_Downloaded.gif");
            }
        }

        public string Image
        {
            get { return imageURL; }
            set { imageURL = value; }
        }

        public string DelImage
        {
            get { return delImageURL; }
            set { delImageURL = value; }
        }

        public string FileTypeStr
        {
            get { return fileTypeStr; }
            set { fileTypeStr = value; }
        }

        public string DummyString
        {
            get { return dummyString; }
            set { dummyString = value; }
        }

        public string FileSizeStr
        {
            get { return fileSizestr; }
            set { fileSizestr = value; }
        }

        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string StatusStr
        {
            set { }
            get
            {
                switch (Status)
                {
                    case 0: return ""; // failed 
                    case 1: return ""; // partial
                    case 100: return ""; // downloaded
                    // Capi returns 101 for expired
                    case 101: return "";
                    case 500: return "";
                    case 501: return "";
                    case 502: return "";
                    default: return "";
                }
            }
        }

        /// <summary>
        /// True only when Status equals 100. The setter discards assigned values, so enabling a
        /// download means changing Status.
        /// </summary>
        public bool DownloadEnabled
        {
            get { return Status == 100; }
            set { }
        }

        #endregion
    }
}
