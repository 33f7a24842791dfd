/*
 * Asks for an EDRM export of a container: id as a string, entity type, name, path, description,
 * integer download type, zip mode and version, whose major and minor enums each hold only _1.
 */
namespace DM2ContentIndexingDataContract
{
    public class EDRMReq
    {
        public string containerId;
        public string description;
        public int downloadType;
        public DM2EntityType entity;
        public EdrmMajorVer majorVer;
        public EdrmMinorVer minorVer;
        public string name;
        public string path;
        public UserInfo userInfo;
        public ZipMode zipMode;
    }
}
