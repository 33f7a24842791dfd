/*
 * Request tag enum with one member, APP_GET_EXCHANGE_MBX_SUBCLIENTS, which is 0.
 */
namespace AppMsg
{
    public enum DbReqTag
    {
        APP_GET_EXCHANGE_MBX_SUBCLIENTS
    }
}
