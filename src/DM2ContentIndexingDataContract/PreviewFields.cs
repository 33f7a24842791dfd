namespace DM2ContentIndexingDataContract
{
    public enum PreviewFields
    {
    }
}
