/*
 * Nests a trace-level enum: lvlInfo is 1 and lvlVerbose is 10; 0 names no level.
 */
namespace com.pelvevel.biz.search
{
    public static class CVLgr
    {
        public enum CVFileLogTraceLevels
        {
            lvlVerbose = 10,
            lvlInfo = 1
        }
    }
}
