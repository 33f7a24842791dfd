/*
 * Parameter names; implicit values run 0 to 4 in declaration order.
 */
namespace DM2ContentIndexingDataContract
{
    public enum ParamName
    {
        CONTAINER_GUID,
        CONTAINER_NAME,
        QUERY_ID,
        TARGET_ID,
        TARGET_NAME
    }
}
