/*
 * Declares one member, ENCRYPTED_FILE, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum CIErrno
    {
        ENCRYPTED_FILE
    }
}
