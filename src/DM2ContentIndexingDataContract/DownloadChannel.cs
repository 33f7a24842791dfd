/*
 * Two download channels; HTTP is zero and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DownloadChannel
    {
        HTTP,
        Stream
    }
}
