/*
 * Component ids; the main component is 1.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class ComponentId
    {
        public const int MAIN_COMPONENT_ID = 1;
    }
}
