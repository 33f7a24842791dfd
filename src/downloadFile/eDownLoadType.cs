/*
 * Kinds of download: exporting container data, online or offline.
 */
namespace com.pelvevel.biz.downloadFile
{
    public enum eDownLoadType
    {
        EXPORT_CONTAINER_DATA,
        ONLINE,
        OFFLINE
    }
}
