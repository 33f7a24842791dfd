/*
 * Name of the global parameter that holds the analytics JVM's minimum required memory.
 */
namespace com.pelvevel.biz.cloud
{
    public static class MasterName
    {
        public static class GlobalParamNames
        {
            public const string ANALYTICS_JVM_MIN_REQUIRED_MEMORY = "AnalyticsJvmMinRequiredMemory";
        }
    }
}
