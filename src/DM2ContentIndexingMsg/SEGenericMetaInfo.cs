/*
 * Groups url, driver, user name and password strings with access node and cloud ids, a company
 * name, query and schema info, name-value maps, a flat-query bool, an SEMetaInfoType and an Error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEGenericMetaInfo
    {
        public int accessNodeClientId;
        public NameValueMaps additionalInfos;
        public int cloudId;
        public string companyName;
        public string driver;
        public List<NameValueMaps> dynamicInfo;
        public Error error;
        public bool isFlatQuery;
        public NameValueMaps nameValueMaps;
        public string password;
        public SEQueryInfo queryInfo;
        public SESchemaInfo schemaInfo;
        public SEMetaInfoType type;
        public string url;
        public string username;
    }
}
