/*
 * Groups indexing settings: core type, version flag, update type, routing key and boolean
 * switches; switches default to false and updateType to All.
 */
namespace AppMsg
{
    public class IndexingOptions
    {
        public IndexCoreType coreType;
        public VersionFlags versionFlag;
        public IndexUpdateType updateType;
        public string routingKey;
        public bool increaseTicks;
        public bool checkPermission;
        public bool checkValidAfof;
        public bool updateAfInfoOnly;
        public bool flush;
        public bool allowParallelProcessing;
    }
}
