/*
 * Identifies a client or subclient entity by its type and int ids.
 */
namespace CvEntitiesDataContract
{
    public class GenericEntity
    {
        public EntityType _type_;
        public int clientId;
        public int subclientId;
    }
}
