/*
 * Header shared by browse and find requests: client, backup set, instance, app type, server, token
 * and time range.
 */
namespace databrowseDataContract
{
    public class WebServiceBrowseHeader
    {
        public int appTypeId;
        public int backupSetId;
        public int clientId;
        public string clientName;
        public string csHostName;
        public string csId;
        public long fromTime;
        public string impersonateUserToken;
        public int instanceId;
        public long toTime;
    }
}
