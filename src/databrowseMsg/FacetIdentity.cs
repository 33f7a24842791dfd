/*
 * Kinds of facet: ANY is 0, ENTITY_EXTRACTION is 1.
 */
namespace databrowseMsg
{
    public enum FacetIdentity
    {
        ANY = 0,
        ENTITY_EXTRACTION = 1
    }
}
