// Stand-in for the management server's user sessions table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmUserSession
    {
        public enum Columns
        {
            CommserveCode,
            IPAddress,
            SessionSignature,
            UserGuid,
            UserName
        }
    }
}
