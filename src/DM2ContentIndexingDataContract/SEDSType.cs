namespace DM2ContentIndexingDataContract
{
    public enum SEDSType
    {
    }
}
