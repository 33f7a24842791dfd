/*
 * Content restore type numbers for directory, device and WS targets, fixed at 14, 15 and 16.
 */
namespace com.pelvevel.biz.restore
{
    public static class RestoreConstants
    {
        public const int CONTENT_RESTORE_TYPE_RESTORE_TO_DIRECTORY = 14;
        public const int CONTENT_RESTORE_TYPE_RESTORE_TO_DEVICE = 15;
        public const int CONTENT_RESTORE_TYPE_RESTORE_TO_WS = 16;
    }
}
