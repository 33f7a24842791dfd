/*
 * Holds int ids for the view, data source, owner, modifying user and reference, int status and
 * owner type, a data source name and SEDSType, two long times and a viewInfo string.
 */
namespace DM2ContentIndexingMsg
{
    public class SESearchView
    {
        public int attribute;
        public long createUTCTime;
        public int dataSourceId;
        public string dataSourceName;
        public SEDSType dataSourceType;
        public int modifiedByUserId;
        public long modifiedUTCTime;
        public int ownerType;
        public int ownerUserId;
        public int referenceId;
        public int searchViewId;
        public string searchViewName;
        public int status;
        public string viewInfo;
    }
}
