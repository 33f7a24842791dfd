namespace DM2ContentIndexingDataContract
{
    public enum CvEventSearchType
    {
    }
}
