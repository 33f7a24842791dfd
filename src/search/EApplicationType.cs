/*
 * Declares one application type, EXCHANGEMAILBOX, valued 0.
 */
namespace com.pelvevel.biz.search
{
    public enum EApplicationType
    {
        EXCHANGEMAILBOX
    }
}
