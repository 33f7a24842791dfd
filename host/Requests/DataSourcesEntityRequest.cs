/*
 * Gathers the arguments of several lookups into one request body, so a field a call does not take
 * keeps its default of zero, false or null.
 */
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the entity, handler, application and connection lookups.</summary>
    public class DataSourcesEntityRequest
    {
        public int entityId;
        public bool getDisabled;
        public int entityType;
        public EntityDetails entityDetails;
        public int operationType;
        public int errorCode;
        public string errorMsg;
        public int reportId;
        public int datasourceId;
        public string handlerName;
        public string datasourceType;
        public int connectionId;
    }
}
