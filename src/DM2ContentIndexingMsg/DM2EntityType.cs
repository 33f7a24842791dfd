/*
 * Seven entity types, valued 0 to 6 in declaration order.
 */
namespace DM2ContentIndexingMsg
{
    public enum DM2EntityType
    {
        DM2_ENTITY_TYPE_SPOTLIGHT,
        EVENT,
        EXCHANGE_MAILBOX,
        EXPORTSET,
        EXTENDED_CLASS_EDiscoveryREVIEWSET,
        REVIEWSET,
        VIEW
    }
}
