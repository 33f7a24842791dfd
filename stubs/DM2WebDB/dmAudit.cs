// Stand-in for the management server's audit trail.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAudit
    {
        public enum Col_GetAuditResponse
        {
            itemKey,
            resultSetId,
            timeServer,
            paramValue,
            paramId,
            userGuid,
            userName,
            serverGuid
        }
    }
}
