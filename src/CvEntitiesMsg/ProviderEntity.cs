/*
 * Identifies a provider by type and id.
 */
namespace CvEntitiesMsg
{
    public class ProviderEntity
    {
        public EntityType _type_;
        public int providerId;
    }
}
