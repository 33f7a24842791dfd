namespace com.pelvevel.biz.restore
{
    public static class RestoreConstants
    {
        public const int CONTENT_RESTORE_TYPE_RESTORE_TO_DIRECTORY = 1;
        public const int CONTENT_RESTORE_TYPE_RESTORE_TO_DEVICE = 2;
        public const int CONTENT_RESTORE_TYPE_RESTORE_TO_WS = 3;
    }
}
