namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of ViewSourceWrapper.GetDocPreview and GetThumbnail: the document, its index server's cloud, the site mode and a keyword to mark.</summary>
    public class SearchIndexPreviewRequest
    {
        public int mode;
        public string docid;
        public int cloudId;
        public long afid;
        public string keyword = "";
        public int returnType;
    }
}
