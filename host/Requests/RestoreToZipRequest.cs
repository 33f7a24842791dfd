/*
 * Carries the zip mode, site mode, download id and the text and cab file locations as one request
 * body.
 */
namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of utils.StartRestoreToZIP.</summary>
    public class RestoreToZipRequest
    {
        public DM2ContentIndexingDataContract.ZipMode zipMode;
        public string downloadID;
        public DM2ContentIndexingDataContract.SiteMode siteMode;
        public string txtFileLocation;
        public string cabFileLocation;
    }
}
