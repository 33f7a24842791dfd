/*
 * Error codes naming the data service area that failed, such as container items, preferences or
 * search parameters.
 */
namespace com.pelvevel.biz.dataService
{
    public enum ServerErrorCodes
    {
        CONTAINER_ITEM_IMPL_ERROR,
        CONTENT_ENTITY_IMPL_ERROR,
        CUSTOM_PREFERENCE_IMPL_ERROR,
        DATA_SERVICE_IMPL_ERROR,
        DATA_SERVICE_ERROR,
        MBUSER_DELEGATE_MAP_IMPL_ERROR,
        SEARCH_PARAMATER_IMPL_ERROR,
        SITE_PREFERENCE_IMPL_ERROR
    }
}
