using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.downloadCenter;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the download-center package calls: the package index (host), the operation and its ids; the readme
    /// preview's package, platform and type, and its answer (readme, errCode, errMessage: the call's out values).</summary>
    public class RestorePackageRequest
    {
        public HostInfo host;
        public string hostTimeZoneName;
        public DcOperationType opType;
        public string packageIDs;
        public string pkgPlatformMapIDs;
        public bool softDelete;
        public int packageId;
        public int platformId;
        public string packageDownloadType;
        public string readme;
        public int errCode;
        public string errMessage;
    }
}
