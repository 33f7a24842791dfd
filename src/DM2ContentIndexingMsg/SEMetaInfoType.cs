/*
 * Declares two values: SEMI_ANY_REPOSITORY 0 and http_type 1.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEMetaInfoType
    {
        SEMI_ANY_REPOSITORY,
        http_type
    }
}
