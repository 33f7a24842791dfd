/*
 * Declares the shared logger for asynchronous index tasks and the numeric error codes reported for
 * their failures.
 */
using DM2WebLib;
using CvDotNetCoreStub;
using Newtonsoft.Json;
using IndexingCore.Core;

namespace com.pelvevel.biz.search
{
    class IndexAsyncTaskLogger
    {
        public static EvDebugDM2Wrapper Logger = DM2WebLib.Utils.LogUtil.getLogger("IndexAsyncTaskProcessor");
    }

    /// <summary>
    /// The codes run from 10001 to 10007, one for each failure kind named by its field.
    /// </summary>
    public static class AsyncTaskErrorCodes
    {
        public static int ERROR_FAILED_TOGET_PROCESSOR = 10001;
        public static int ERROR_INVALID_TASKID = 10002;
        public static int ERROR_FAILED_TO_BEGIN = 10003;
        public static int ERROR_FAILED_TO_END = 10004;
        public static int ERROR_FAILED_TO_GETSTATE = 10005;
        public static int ERROR_INVALID_REQ = 10006;
        public static int ERROR_IN_PROCESSING = 10007;
    }
}
