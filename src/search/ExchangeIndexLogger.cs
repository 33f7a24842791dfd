/*
 * Gives Exchange index operations a shared logger named ExchangeIndexOps.
 */
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.search
{
    public class ExchangeIndexLogger
    {
        public static EvDebugDM2Wrapper Logger = LogUtil.getLogger("ExchangeIndexOps");
    }
}
