/*
 * Names for entries in OpenFileReq.fileParams with implicit values 0 to 18; DOCUMENT_ID (2) and
 * DocumentId (4) are distinct members.
 */
namespace DM2ContentIndexingDataContract
{
    public enum eOpenFileParams
    {
        Channel,
        ClientOS,
        DOCUMENT_ID,
        DestPath,
        DocumentId,
        DownloadId,
        DownloadName,
        DownloadOSType,
        DownloadType,
        FileURL,
        LinkOwners,
        PELVEVEL_GUID,
        PlatformId,
        PlatformName,
        RESPONSE_TYPE,
        SiteMode,
        SourcePath,
        URL,
        IGNORE_CACHE
    }
}
