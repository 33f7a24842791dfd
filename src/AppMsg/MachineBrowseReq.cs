/*
 * Asks to browse a path on a client, with cloud apps properties.
 */
namespace AppMsg
{
    public class MachineBrowseReq
    {
        public string path;
        public CvEntitiesMsg.ClientEntity clientEntity;
        public CloudAppsBrowseProperties cloudAppsProperties;
    }
}
