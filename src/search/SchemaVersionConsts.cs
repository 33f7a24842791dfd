/*
 * Declares two schema versions: V1 = 0, the default, and V2 = 1.
 */
namespace com.pelvevel.biz.search
{
    public enum SchemaVersionConsts
    {
        SchemaVersion_V1,
        SchemaVersion_V2
    }
}
