/*
 * Inputs for an index import: search request, destination app and client ids, job id, token,
 * resume mark, operation type and custom properties.
 */
namespace DM2ContentIndexingMsg
{
    public class CVImportIndexReq
    {
        public NameValueMaps customProperties;
        public int destinationAppId;
        public int destinationClientId;
        public string importJobToken;
        public ImportIndexOpType importOpType;
        public long jobId;
        public string resumeJobMark;
        public CVSearchReq searchReq;
    }
}
