/*
 * Lists four entity kinds numbered 0 to 3, from CLIENT to SUBCLIENT_ENTITY.
 */
namespace CvEntitiesDataContract
{
    public enum EntityType
    {
        CLIENT,
        CLIENT_ENTITY,
        SUBCLIENT,
        SUBCLIENT_ENTITY
    }
}
