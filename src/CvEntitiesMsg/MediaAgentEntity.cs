/*
 * Identifies a media agent by type, id and name.
 */
namespace CvEntitiesMsg
{
    public class MediaAgentEntity
    {
        public EntityType _type_;
        public int mediaAgentId;
        public string mediaAgentName;
    }
}
