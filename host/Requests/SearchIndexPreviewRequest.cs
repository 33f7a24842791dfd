using System.Collections.Generic;
using System.Net;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of ViewSourceWrapper.GetDocPreview, GetThumbnail and GetContentPreview: the document, its index server's cloud, the site mode and a keyword to mark;
    /// of OnlinePreviewRequestProcessor.processOnlinePreviewRequest also the data source, the item's path and the redaction asked (ENABLE_REDACTION, ENTITY_KEYS, CUSTOM_REDACT_VALUES), answered with its preview and error.</summary>
    public class SearchIndexPreviewRequest
    {
        public int mode;
        public string docid;
        public int cloudId;
        public long afid;
        public string keyword = "";
        public int returnType;
        public int datasourceId;
        public string itemPath;
        public bool isMasked;
        public bool isRedactionEnabled;
        public List<string> entityKeys;
        public List<string> customRedactKeys;
        public string preview;
        public HttpStatusCode errorCode;
        public string errorString;

        /// <summary>The preview request of the signed-in user these arguments name.</summary>
        public PreviewRequest Preview(string userName)
        {
            PreviewRequest request = new PreviewRequest { userName = userName, siteMode = mode, documentId = docid, CloudId = cloudId, ArchiveFileId = (int)afid, DatasourceId = datasourceId, itemPath = itemPath,
                IsRedactionEnabled = isRedactionEnabled, EntityKeys = entityKeys, CustomRedactKeys = customRedactKeys };
            request["keyword"] = keyword;
            return request;
        }
    }
}
