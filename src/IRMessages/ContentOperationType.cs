/*
 * Three operations numbered 0 to 2 by order, so reordering them changes their values.
 */
namespace IRMessages
{
    public enum ContentOperationType
    {
        CONTENT2_ADD_ITEM_TO_CENTRAL_INDEX,
        CONTENT2_ADD_ITEM_TO_CENTRAL_INDEX_WITH_PROXY,
        CONTENT2_DELETE_ITEM_FROM_CENTRAL_INDEX
    }
}
