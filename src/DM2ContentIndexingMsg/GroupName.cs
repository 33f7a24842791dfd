namespace DM2ContentIndexingMsg
{
    public enum GroupName
    {
        Report,
        clientGroup
    }
}
