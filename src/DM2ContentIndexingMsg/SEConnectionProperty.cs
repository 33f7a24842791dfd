/*
 * Holds connection fields as plain values: id and name, url, machine name, port, domain, user name
 * and password strings, an int attribute and two long times.
 */
namespace DM2ContentIndexingMsg
{
    public class SEConnectionProperty
    {
        public int attribute;
        public int connectionId;
        public string connectionName;
        public long createUTCTime;
        public string domain;
        public string machineName;
        public long modifiedUTCTime;
        public string password;
        public int port;
        public string url;
        public string username;
    }
}
