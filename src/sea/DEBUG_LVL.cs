/*
 * Debug levels: VERBOSE is 10 and DEBUG is 5.
 */
namespace com.pelvevel.biz.sea
{
    public enum DEBUG_LVL
    {
        VERBOSE = 10,
        DEBUG = 5
    }
}
