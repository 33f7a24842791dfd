// Stand-in for the management server's clients and subclients tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmClient
    {
        public enum UserClientFilterType
        {
            VIEW_ALL,
            CVX_EXCH_MBX
        }

        public enum Columns
        {
            CLIENT_ID,
            CLIENT_NAME,
            APPID,
            CLIENTID,
            COMMCELLNUMBER,
            BackupSetId,
            AppTypeId,
            ClientId,
            CommCellId,
            subclientGUID,
            CommCell_Number,
            Instance_Id
        }

        public enum Columns_CloudSubClients
        {
            DataType,
            CloudId
        }
    }
}
