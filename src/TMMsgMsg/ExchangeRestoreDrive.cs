/*
 * Drive for an Exchange restore: automatic (0) or primary (1).
 */
namespace TMMsgMsg
{
    public enum ExchangeRestoreDrive
    {
        AUTOMATIC = 0,
        PRIMARY = 1
    }
}
