/*
 * Dynamic entity types: FSO_CLIENT is zero, FSO_CLIENTGROUP is one.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum SupportedDynamicEntityTypes
    {
        FSO_CLIENT,
        FSO_CLIENTGROUP
    }
}
