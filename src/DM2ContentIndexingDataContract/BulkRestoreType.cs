namespace DM2ContentIndexingDataContract
{
    public enum BulkRestoreType
    {
    }
}
