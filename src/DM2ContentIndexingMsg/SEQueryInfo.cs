/*
 * Groups a query string with its column metadata list and SEOutputInfo rows.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEQueryInfo
    {
        public List<SEColumnsMetaInfo> columnNames;
        public SEOutputInfo outputInfos;
        public string query;
    }
}
