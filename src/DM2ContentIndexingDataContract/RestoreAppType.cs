namespace DM2ContentIndexingDataContract
{
    public enum RestoreAppType
    {
    }
}
