/*
 * Download constants; APP_TYPE_SECONDARY_CUE is its single member.
 */
namespace com.pelvevel.biz.downloadFile
{
    public enum eConstants
    {
        APP_TYPE_SECONDARY_CUE
    }
}
