/*
 * Declares eSUCCESS as 0, so the enum's default value is eSUCCESS.
 */
namespace com.pelvevel.biz.search
{
    public enum EIndexMapperReturn
    {
        eSUCCESS = 0
    }
}
