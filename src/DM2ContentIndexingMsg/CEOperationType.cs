namespace DM2ContentIndexingMsg
{
    public enum CEOperationType
    {
        kEDiscoveryRedactPreview
    }
}
