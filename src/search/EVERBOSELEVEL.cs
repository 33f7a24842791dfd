/*
 * The values 1 and 10 match CVLgr's lvlInfo and lvlVerbose trace levels.
 */
namespace com.pelvevel.biz.search
{
    public enum EVERBOSELEVEL
    {
        VERBOSE_DETAIL = 10,
        DEFAULT_LEVEL = 1
    }
}
