/*
 * Holds one shared static logger named "IndexBasedCI" for these classes.
 */
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    class IndexLogger
    {
        public static EvDebugDM2Wrapper Logger = LogUtil.getLogger("IndexBasedCI");
    }
}
