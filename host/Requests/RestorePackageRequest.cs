using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.downloadCenter;

namespace com.pelvevel.biz.host
{
    /// <summary>The download-center package calls' arguments (index host, operation, ids; readme package) and the readme's answer (out values).</summary>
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
