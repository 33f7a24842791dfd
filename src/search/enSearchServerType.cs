/*
 * A single server kind, ES_INDEX, whose implicit value is 0.
 */
namespace com.pelvevel.biz.search
{
    public enum enSearchServerType
    {
        ES_INDEX
    }
}
