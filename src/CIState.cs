/*
 * Lists two states: CI_UNKNOWN as 0 and ENCRYPTED_CIFILE as 1.
 */
namespace com.pelvevel.biz
{
    public enum CIState
    {
        CI_UNKNOWN,
        ENCRYPTED_CIFILE
    }
}
