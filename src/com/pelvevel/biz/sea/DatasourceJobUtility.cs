using DM2WebDB;

namespace com.pelvevel.biz.sea
{
    public static class DatasourceJobUtility
    {
        // An online crawl runs on the subclient's own client: the subclient must exist and belong to that client.
        public static bool CheckOnlineCrawlValidAssociation(int subClientId, int clientId)
        {
            return clientId > 0 && new dmClient().GetClientIdBySubclient(subClientId, false) == clientId;
        }
    }
}
