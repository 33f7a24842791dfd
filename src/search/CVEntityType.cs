/*
 * Declares one entity type, ENTITY_TYPE_DOMINO, valued 0.
 */
namespace com.pelvevel.biz.search
{
    public enum CVEntityType
    {
        ENTITY_TYPE_DOMINO
    }
}
