namespace DM2ContentIndexingDataContract
{
    public enum DownloadStatus
    {
    }
}
