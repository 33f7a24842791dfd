// Stand-in for the management server's index collections tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbCollectionHandler
    {
        public enum ESECommcell
        {
            iSEAdvErrorCode,
            vcSEAdvErrorMessage,
            iID,
            iClientId,
            vcCommcellAlias,
            vcCCHostName,
            vcCommcellGUID,
            iFlags,
            vcSqlInstance,
            vcSqlAccessInfo,
            vcProxyClientName,
            vcProxyHostName,
            iProxyPortNumber,
            iIsRemoteConfigured
        }
    }
}
