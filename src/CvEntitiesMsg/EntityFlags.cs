/*
 * Carries a single deleted flag for an entity.
 */
namespace CvEntitiesMsg
{
    public class EntityFlags
    {
        public bool deleted;
    }
}
