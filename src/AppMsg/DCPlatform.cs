/*
 * Describes one package platform: separate locations for the package and its readme, each with its
 * own repository, plus an error detail.
 */
namespace AppMsg
{
    public class DCPlatform
    {
        public int id;
        public int pkgPlatformMapId;
        public string location;
        public string readMeLocation;
        public DCPackageRepository pkgRepository;
        public DCPackageRepository readmeRepository;
        public GenericResp errorDetail;
    }
}
