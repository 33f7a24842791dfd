/*
 * Holds esl_10, an int constant equal to 10 that is compiled into callers.
 */
namespace com.pelvevel.biz.sea
{
    public static class SearchCommon
    {
        public const int esl_10 = 10;
    }
}
