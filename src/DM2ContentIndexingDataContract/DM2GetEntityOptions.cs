/*
 * Options for fetching entities; DMGetEntityOptionsNone is zero and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DM2GetEntityOptions
    {
        DMGetEntityOptionsNone,
        DM2_GET_ENTITY_OPTION_DEFAULT,
        GET_ALL_ENTITIES,
        IncludeInactiveEntities
    }
}
