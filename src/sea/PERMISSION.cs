/*
 * Declares one member, postData, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.sea
{
    public enum PERMISSION
    {
        postData
    }
}
