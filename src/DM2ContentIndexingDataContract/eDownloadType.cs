/*
 * Download kinds with implicit values 0 to 8 in declaration order.
 */
namespace DM2ContentIndexingDataContract
{
    public enum eDownloadType
    {
        AppDownload,
        DBPath,
        DefaultAppDownload,
        DefaultXMLDownload,
        DownloadCenter,
        Native,
        Package,
        PlainXMLDownload,
        StreamDownload
    }
}
