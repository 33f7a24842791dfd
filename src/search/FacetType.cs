/*
 * Declares FACET_FOLDER = 0, the default, and FACET_CUSTODIAN = 1.
 */
namespace com.pelvevel.biz.search
{
    public enum FacetType
    {
        FACET_FOLDER,
        FACET_CUSTODIAN
    }
}
