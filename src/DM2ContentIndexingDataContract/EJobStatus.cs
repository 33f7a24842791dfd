namespace DM2ContentIndexingDataContract
{
    public enum EJobStatus
    {
    }
}
