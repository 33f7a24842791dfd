/*
 * Holds one property name and string value with its PropertyType, tied to a data source id and
 * entity.
 */
namespace DM2ContentIndexingMsg
{
    public class SearchServerDataStat
    {
        public int datasourceId;
        public int entityId;
        public global::CvEntitiesMsg.EntityType entityType;
        public string propertyName;
        public string propertyValue;
        public PropertyType valueType;
    }
}
