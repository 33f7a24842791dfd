/*
 * Application type with a single member, Exchange, valued zero.
 */
namespace com.pelvevel.biz.sea
{
    public enum DMAppType
    {
        Exchange
    }
}
