/*
 * Names two app types; LiveBrowse is zero and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DM2AppType
    {
        LiveBrowse,
        OfficeOnline
    }
}
