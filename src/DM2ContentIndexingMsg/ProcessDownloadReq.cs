/*
 * Names a destination client id, folder and file, a single-file bool and the DownloadPath list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ProcessDownloadReq
    {
        public int destClientId;
        public string destPath;
        public string destFile;
        public bool singleFile;
        public List<DownloadPath> paths;
    }
}
