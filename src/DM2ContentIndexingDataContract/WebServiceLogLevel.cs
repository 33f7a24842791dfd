namespace DM2ContentIndexingDataContract
{
    public enum WebServiceLogLevel
    {
    }
}
