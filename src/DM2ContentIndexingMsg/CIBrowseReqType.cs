/*
 * Browse request kinds with implicit values 0 to 5.
 */
namespace DM2ContentIndexingMsg
{
    public enum CIBrowseReqType
    {
        EMAIL,
        EXCHANGERESTRORATOMAILBOX,
        LN,
        LOTUSNOTESRESTORETOMAILBOX,
        NON_LN,
        UNKNOWN
    }
}
