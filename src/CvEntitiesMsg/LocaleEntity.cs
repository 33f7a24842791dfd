/*
 * Identifies a locale by type and id.
 */
namespace CvEntitiesMsg
{
    public class LocaleEntity
    {
        public EntityType _type_;
        public int localeId;
    }
}
