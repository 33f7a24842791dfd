using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of SearchImpl.ExportSearchResults and CompareResults: the request and the writer's number (CVExportSearchWriter); of SearchEx and SearchExObj: the request and its type.</summary>
    public class SearchExportRequest
    {
        public CVSearchReq searchReq;
        public PITCompareSearchReq compareReq;
        public int outType;
        public SearchType type;
    }
}
