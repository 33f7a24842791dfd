/*
 * Describes one table: name, column metadata, primary key column names, an incremental bool and
 * output rows.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SETableInfo
    {
        public List<SEColumnsMetaInfo> columnNames;
        public bool isIncremental;
        public SEOutputInfo outputInfos;
        public List<string> primaryKey;
        public string tableName;
    }
}
