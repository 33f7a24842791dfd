/*
 * Returns a list of data source statuses with one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DataSourceHistoryResp
    {
        public Error error;
        public List<SEDSStatus> status;
    }
}
