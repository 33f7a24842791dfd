namespace DM2ContentIndexingMsg
{
    public enum IRFilterGroupType
    {
        HandleSpecialCharsForTag
    }
}
