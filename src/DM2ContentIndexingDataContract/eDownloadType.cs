namespace DM2ContentIndexingDataContract
{
    public enum eDownloadType
    {
    }
}
