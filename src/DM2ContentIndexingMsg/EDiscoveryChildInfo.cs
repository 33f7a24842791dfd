/*
 * Pairs a data source entity and a path with custom properties.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryChildInfo
    {
        public NameValueMaps customProperties;
        public global::CvEntitiesMsg.SEADataSourceEntity dsEntity;
        public string path;
    }
}
