// Stand-in for the management server's data-source tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbDatasourceHandler
    {
        public enum ESEDataSourceJobInfo
        {
            DATASOURCE,
            NUM_ADDED,
            NUM_FAILED,
            ERROR_MSG,
            ERROR_CODE,
            END_TIME,
            JOB_STATUS,
            JOB_ID,
            START_TIME
        }

        public enum ESEGetDataSourcesAsTable
        {
            error_code,
            errLogMessage,
            ci_id,
            ci_name,
            CoreId,
            cloud_id,
            ClientId,
            ci_attribute,
            core_attribute,
            core_name,
            actual_core_name,
            subclient_type,
            Permission_SetIds,
            multinode_ds_id,
            displayName
        }

        public enum ESEDataSourceType
        {
            DATASOURCE_TYPE_ID,
            DATASOURCE_TYPE_GUID,
            ATTRIBUTE,
            STATUS,
            DATASOURCE_TYPE_NAME,
            PARENT_DATASOURCE_TYPE_GUID,
            PARENT_DATASOURCE_TYPE_NAME
        }

        public enum ESEConnectionProperty
        {
            connectionId,
            connectionName,
            machineName,
            username,
            password,
            domain,
            port,
            url,
            attribute,
            createTime,
            modifiedTime
        }
    }
}
