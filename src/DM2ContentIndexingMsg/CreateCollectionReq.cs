/*
 * Collects collection settings: name, description, schema type, maximum field count, attribute
 * bits, target server, and cloud source type and subtype.
 */
namespace DM2ContentIndexingMsg
{
    public class CreateCollectionReq
    {
        public int attribute;
        public CIServer ciserver;
        public string collectionName;
        public string description;
        public int maxFieldCount;
        public string schemaType;
        public CloudSourceType sourceType;
        public CloudSubSourceType subsourceType;
    }
}
