/*
 * Issues session keys as fresh GUID strings and checks a key's validity through dmUserSession; the
 * stored timeout is a zero-length span.
 */
using System;
using DM2WebDB;

public class DM2Session
{
    static TimeSpan timeout = new TimeSpan(0,0,0,0);

    public static string CreateSession()
    {
        return Guid.NewGuid().ToString();
    }

    public static bool UpdateSession(string key)
    {
        return dmUserSession.isSessionValid(key);
    }

    private static TimeSpan getSessionTimeOut()
    {
        return timeout;
    }

    public static string SessionID
    {
        get
        {
            return Guid.NewGuid().ToString();
        }
    }
}
