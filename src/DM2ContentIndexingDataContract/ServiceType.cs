namespace DM2ContentIndexingDataContract
{
    public enum ServiceType
    {
        ActiveDirectory,
        LotusNotes
    }
}
