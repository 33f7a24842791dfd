/*
 * Declares one value, SEARCH_UI_INDEX_COLLECTION, which is the default zero.
 */
namespace DM2ContentIndexingMsg
{
    public enum SECoreCollectionAttribute
    {
        SEARCH_UI_INDEX_COLLECTION
    }
}
