/*
 * Holds a OneDrive folder rename as strings: backup time, old and new paths, new parent GUID.
 */
namespace com.pelvevel.biz.search
{
    public class OneDriveIndexItemRenameParam
    {
        public string backupTime { get; set; }
        public string oldFolderPath { get; set; }
        public string newFolderPath { get; set; }
        public string newParentGUID { get; set; }
    }
}
