/*
 * Download states numbered from eDS_NA at zero to E_KILLED at seven; the two recalled states are
 * separate values.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DownloadStatus
    {
        eDS_NA,
        eDS_SCHEDULED,
        eDS_STARTED,
        eDS_COMPLETED,
        eDS_FAILED,
        eDS_RECALLED,
        eDS_RECALLED_READY_FOR_CONCURRENT_READ,
        E_KILLED
    }
}
