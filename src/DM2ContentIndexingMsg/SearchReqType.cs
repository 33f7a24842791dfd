/*
 * Declares seven values in written order, DECRYPTION 0 through user 6.
 */
namespace DM2ContentIndexingMsg
{
    public enum SearchReqType
    {
        DECRYPTION,
        GALAXY,
        METALLIC_CONDITIONAL_WRITE_REQ,
        POST_RECALL,
        eFLA_SEARCH,
        faceted,
        user
    }
}
