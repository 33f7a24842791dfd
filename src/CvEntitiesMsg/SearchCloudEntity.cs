/*
 * Identifies a search cloud by type, id, name and display name.
 */
namespace CvEntitiesMsg
{
    public class SearchCloudEntity
    {
        public EntityType _type_;
        public int cloudId;
        public string cloudName, cloudDisplayName;
    }
}
