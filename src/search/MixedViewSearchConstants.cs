/*
 * Holds one string constant whose text equals its own name.
 */
namespace com.pelvevel.biz.search
{
    public static class MixedViewSearchConstants
    {
        public const string ALWAYS_EXPAND_MULTINODE_DATASOURCE = "ALWAYS_EXPAND_MULTINODE_DATASOURCE";
    }
}
