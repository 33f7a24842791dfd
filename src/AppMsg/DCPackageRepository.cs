/*
 * Describes a package repository: ids, int server type, network path, account name, encoded
 * password and an error detail.
 */
namespace AppMsg
{
    public class DCPackageRepository
    {
        public int repositoryId;
        public int clientId;
        public int serverType;
        public string networkPath;
        public string domainAndUserName;
        public string encodedPassword;
        public GenericResp errorDetail;
    }
}
