/*
 * Download failure codes, stored as unsigned 32-bit values.
 */
namespace DM2WebLib
{
    public enum DownloadErrorCode : uint
    {
        NO_DOWNLOAD_PERMISSION = 1
    }
}
