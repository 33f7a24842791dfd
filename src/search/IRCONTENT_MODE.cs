/*
 * Declares one mode, IR_CONTENT_NO, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum IRCONTENT_MODE
    {
        IR_CONTENT_NO
    }
}
