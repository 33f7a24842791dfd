/*
 * Describes a compliance download: source and destination containers, destination path,
 * description, grouping, site mode, options and a restore type given as a plain integer.
 * DownloadRequest and ComplianceDownloadRetryOptions both carry it.
 */
namespace DM2ContentIndexingDataContract
{
    public class ComplianceDownloadRequest
    {
        public Container destContainer;
        public string destinationPath;
        public string downLoadDesc;
        public eGroupingField grouping;
        public SiteMode mode;
        public Container originatingContainer;
        public DownloadOptions options;
        public int restoreType;
    }
}
