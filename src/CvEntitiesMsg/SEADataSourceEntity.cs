/*
 * Identifies a data source by type, id and name.
 */
namespace CvEntitiesMsg
{
    public class SEADataSourceEntity
    {
        public EntityType _type_;
        public int seaDataSourceId;
        public string seaDataSourceName;
    }
}
