using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SubclientDataSourceInfo
    {
        public global::AppMsg.CloudServerType CloudType;
        public int DataSourceId;
        public string Property;
    }
}
