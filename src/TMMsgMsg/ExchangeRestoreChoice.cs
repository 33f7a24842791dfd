namespace TMMsgMsg
{
    public enum ExchangeRestoreChoice
    {
        MAILBOX = 1,
        ALLMAILS = 2
    }
}
