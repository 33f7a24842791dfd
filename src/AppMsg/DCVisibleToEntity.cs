/*
 * Names one entity a package is visible to, by guid and entity type.
 */
namespace AppMsg
{
    public class DCVisibleToEntity
    {
        public string guid;
        public CvEntitiesMsg.EntityType type;
    }
}
