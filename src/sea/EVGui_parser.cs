/*
 * Holds one unsigned request constant, EVGui_updateSubClientPropertiesRequest, set to 1.
 */
namespace com.pelvevel.biz.sea
{
    public static class EVGui_parser
    {
        public const uint EVGui_updateSubClientPropertiesRequest = 1;
    }
}
