/*
 * Error enumeration with one member, NoErr, set explicitly to zero.
 */
namespace com.pelvevel.biz.sea
{
    public enum Errors
    {
        NoErr = 0
    }
}
