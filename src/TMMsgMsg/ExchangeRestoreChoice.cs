/*
 * What an Exchange restore takes: a mailbox (0) or all mails (1).
 */
namespace TMMsgMsg
{
    public enum ExchangeRestoreChoice
    {
        MAILBOX = 0,
        ALLMAILS = 1
    }
}
