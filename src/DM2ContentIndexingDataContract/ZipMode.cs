namespace DM2ContentIndexingDataContract
{
    public enum ZipMode
    {
    }
}
