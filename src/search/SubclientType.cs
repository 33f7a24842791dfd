/*
 * Declares one subclient type, FS, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum SubclientType
    {
        FS
    }
}
