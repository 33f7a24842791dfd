/*
 * Two service kinds, EMAIL and EXCHANGE, with implicit values 0 and 1.
 */
namespace com.pelvevel.biz.search
{
    public enum eSearchServiceType
    {
        EMAIL,
        EXCHANGE
    }
}
