/*
 * Holds the common plugin client's plugin types; one member, valued 0.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class CVCommonPluginClientV1
    {
        public enum PluginType
        {
            PLUGIN_CTSO
        }
    }
}
