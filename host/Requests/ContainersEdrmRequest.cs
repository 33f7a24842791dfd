using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of ExportHandler.exportToEdrmXML: the request, how to package it and the items per page.</summary>
    public class ContainersEdrmRequest
    {
        public EDRMReq generationReq;
        public ZipMode zipmode;
        public int customPageSize;
    }
}
