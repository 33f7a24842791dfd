namespace DM2ContentIndexingDataContract
{
    public enum SiteMode
    {
    }
}
