/*
 * CI_STATE_SUCCESS_EDGE matches ContentIndexConstants' "1"; both values are strings, not numbers.
 */
namespace com.pelvevel.biz.search
{
    public static class PelveVelConstants
    {
        public const string CI_STATE_DELETED = "3333";
        public const string CI_STATE_SUCCESS_EDGE = "1";
    }
}
