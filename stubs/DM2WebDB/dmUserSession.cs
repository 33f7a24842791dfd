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

        // Sessions are session rows with the columns of Columns and the session key.
        public static bool isSessionValid(string key)
        {
            return WebDbStore.Find("session", "key", key) != null;
        }

        public string GetIPForSession(string sessionId)
        {
            return WebDbStore.Value("session", Columns.IPAddress.ToString(), "key", sessionId);
        }

        public DataTable SelectUserSessions(string userGuid)
        {
            return WebDbStore.ToTable("session", WebDbStore.Select("session", Columns.UserGuid.ToString(), userGuid), Enum.GetNames(typeof(Columns)));
        }
    }
}
