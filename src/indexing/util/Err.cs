/*
 * Error code constants; E12612 holds the number 12612.
 */
namespace com.pelvevel.biz.indexing.util
{
    public static class Err
    {
        public const int E12612 = 12612;
    }
}
