/*
 * Data types; CI_TYPE_ALL is 0 and the default.
 */
namespace DM2ContentIndexingMsg
{
    public enum CIDataType
    {
        CI_TYPE_ALL,
        CI_TYPE_EMAIL,
        CI_TYPE_FS
    }
}
