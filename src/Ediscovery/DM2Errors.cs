/*
 * Error values: the exchange drive browse warning is 0, general failure is 1.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum DM2Errors
    {
        WARNING_EXDRIVE_BROWSE,
        FAILED_GENERAL
    }
}
