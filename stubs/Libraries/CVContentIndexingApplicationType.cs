// Stand-in for the content-indexing library's file-system application types (DM2ContentIndexing.CVContentIndexingApplicationType); the numbers are the file app types of DM2WebLib.Utilities.
namespace DM2ContentIndexing
{
    public enum CVContentIndexingApplicationType
    {
        CV_FILE_SYSTEM_APPTYPE_FILESYSTEMAGENT = 33,
        CV_FILE_SYSTEM_APPTYPE_USER = 42
    }
}
