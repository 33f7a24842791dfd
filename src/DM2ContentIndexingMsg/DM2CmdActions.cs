namespace DM2ContentIndexingMsg
{
    public enum DM2CmdActions
    {
        COPY,
        DISPLAY
    }
}
