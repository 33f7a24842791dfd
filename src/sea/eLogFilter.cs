/*
 * By value the members run ERROR 1, INFO 2, FUNCTION 3, DETAIL1 4, DETAIL2 5.
 */
namespace com.pelvevel.biz.sea
{
    public enum eLogFilter
    {
        INFO = 2,
        DETAIL1 = 4,
        FUNCTION = 3,
        DETAIL2 = 5,
        ERROR = 1
    }
}
