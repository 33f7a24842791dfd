/*
 * Plain nested data classes describe a generic data source request: GenericMetaInfo holds
 * connection fields, either a schema of tables or one query, name-value settings and an error. The
 * init methods only create empty collections so callers can append without null checks; every
 * other field starts null.
 */
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    public class SEDataContract
    {

        public class ErrorObj
        {
            public Int32? errorCode;
            public string errorMessage;
        }

        public class GenericMetaInfo
        {
            public string username, password, companyName, url, driver;
            public Dictionary<string, string> additionalInfos;
            public string type;
            /// <summary>
            /// Nullable, so an unset value stays apart from an explicit false.
            /// </summary>
            public Boolean? isFlatQuery;
            public SchemaInfo schemaInfo;
            public QueryInfo queryInfo;
            public List<NameValueMap> nameValueMaps;
            public List<List<NameValueMap>> dynamicInfo;
            public ErrorObj error;
        }

        public class NameValueMap
        {
            public string name, value;
            public List<string> values;
        }

        public class QueryInfo
        {
            public string query;
            public List<ColumnsMetaInfo> columnNames;
            public OutputInfo outputInfos;

            /// <summary>
            /// Creates a fresh OutputInfo without calling its init, so outputInfos.rows and rowsCnt
            /// stay null until OutputInfo.init runs.
            /// </summary>
            public void init()
            {
                columnNames = new List<ColumnsMetaInfo>();
                outputInfos = new OutputInfo();
            }
        }

        public class ColumnsMetaInfo
        {
            public string columnName, dataType;
        }

        public class OutputInfo
        {
            public Int32? rowsCnt;
            public List<List<String>> rows;

            public void init()
            {
                // Starts at zero; nothing here keeps it equal to rows.Count.
                rowsCnt = 0;
                rows = new List<List<String>>(); 
            }
        }

        public class SchemaInfo
        {
            public List<TableInfo> tablesInfo;

            public void init()
            {
                tablesInfo = new List<TableInfo>();
            }
        }

        public class TableInfo
        {
            public string tableName;
            public List<ColumnsMetaInfo> columnNames;
            public List<string> primaryKey;
            public OutputInfo outputInfos;
            /// <summary>
            /// A plain bool, so it is false unless set.
            /// </summary>
            public Boolean isIncremental;

            /// <summary>
            /// As in QueryInfo.init, outputInfos.rows stays null until OutputInfo.init runs.
            /// </summary>
            public void init()
            {
                columnNames = new List<ColumnsMetaInfo>();
                outputInfos = new OutputInfo();
                primaryKey = new List<string>();
            }
        }
    }
}
