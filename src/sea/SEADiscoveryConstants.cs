/*
 * Holds one string constant; because it is const, its text is compiled into each caller.
 */
namespace com.pelvevel.biz.sea
{
    public static class SEADiscoveryConstants
    {
        public const string SP_DS_SOURCE_TYPE = "sourcetype";
    }
}
