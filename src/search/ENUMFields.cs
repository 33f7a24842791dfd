/*
 * Eleven members valued 0 to 10 in order, FILE_READACLS first and CVOWNER last.
 */
namespace com.pelvevel.biz.search
{
    public enum ENUMFields
    {
        FILE_READACLS,
        OWNER,
        FILE_DENYACLS,
        DCFLAGS,
        TAGS,
        EMAIL_RECIPIENTLIST,
        EMAIL_FROM,
        FOLDER_PATH,
        APPID,
        CUSTODIAN,
        CVOWNER
    }
}
