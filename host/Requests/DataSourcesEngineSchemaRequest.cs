using System.Collections.Generic;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the schema calls: a data source or handler, the field, field types or cloud they concern.</summary>
    public class DataSourcesEngineSchemaRequest
    {
        public int datasourceId;
        public int handlerId;
        public int cloudId;
        public bool retrieveDynamicField;
        public bool retrieveInternalCopyField;
        public bool forceSync;
        public string fieldName;
        public List<string> fields;
        public NameValuePairsLst fieldTypes;
    }
}
