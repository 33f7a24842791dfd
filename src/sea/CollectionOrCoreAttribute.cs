/*
 * Collection or core attribute values; DF is the only member, valued 1.
 */
namespace com.pelvevel.biz.sea
{
    public enum CollectionOrCoreAttribute
    {
        DF = 1
    }
}
