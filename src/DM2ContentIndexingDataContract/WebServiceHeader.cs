/*
 * Context sent with a web service request: app type, backup set, client, instance and commcell
 * ids, host name, mailbox guid, SiteMode, service type, fromTime and toTime longs, impersonation
 * token and duplicate-check flag.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebServiceHeader
    {
        public int appTypeId;
        public int backupSetId;
        public int clientId;
        public string clientName;
        public int commcellNo;
        public string csHostName;
        public bool doCheckDuplicate;
        public long fromTime;
        public string impersonateUserToken;
        public int instanceId;
        public string mbGuid;
        public SiteMode mode;
        public int serviceType;
        public long toTime;
    }
}
