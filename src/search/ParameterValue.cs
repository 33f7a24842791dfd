/*
 * ENGLISH holds the lowercase text "english" as a compile-time constant.
 */
namespace com.pelvevel.biz.search
{
    public static class ParameterValue
    {
        public const string ENGLISH = "english";
    }
}
