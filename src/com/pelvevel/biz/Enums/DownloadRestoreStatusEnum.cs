/*
 * Unsigned error codes for a download that was canceled or went over a limit.
 */
namespace com.pelvevel.biz.Enums
{
    public class DownloadRestoreStatusEnum
    {
        public enum DownloadRestoreErrorCode : uint
        {
            DOWNLOADCANCELED = 1,
            DOWNLOADMORETHANLIMIT = 2
        }
    }
}
