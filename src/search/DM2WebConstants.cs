/*
 * Nests ClientType with one member, FILE_SYSTEM, valued 0.
 */
namespace com.pelvevel.biz.search
{
    public static class DM2WebConstants
    {
        public enum ClientType
        {
            FILE_SYSTEM
        }
    }
}
