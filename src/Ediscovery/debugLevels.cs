/*
 * Two numbered debug levels, 5 and 10; the default value 0 matches neither.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum debugLevels
    {
        MinVerbose = 5,
        ThrottledVerbose = 10
    }
}
