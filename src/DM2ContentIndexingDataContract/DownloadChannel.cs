namespace DM2ContentIndexingDataContract
{
    public enum DownloadChannel
    {
    }
}
