/*
 * Maps restore, download, export and package paths to handlers, most of which create the matching
 * business object for each request and pass along the request's fields, filling the user id or
 * GUID from the signed-in user where the call takes one. Calls that return a Stream go through
 * Bytes, which copies the stream into a byte array and disposes it, so the answer carries bytes
 * and no open stream. The PackageReadmePreview route writes its result and both out-parameters
 * into the request and returns that request. Arguments the request does not carry are passed as
 * constants such as null, false, 0 or a default EventOperation, and the deleted count from
 * TriggerDeleteOnlineData is not part of its answer.
 */
using System.Collections.Generic;
using System.IO;
using DM2ContentIndexingDataContract;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.com.pelvevel.biz.sea;
using com.pelvevel.biz.downloadCenter;
using com.pelvevel.biz.downloadFile;
using com.pelvevel.biz.restore;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// No instance is shared between requests, because each Restore, DownLoad, RestoreAll and
        /// manager object is built inside its handler. The NFS retrieve sets Length from the
        /// request through an object initializer, so it is in place before StartRetrieve runs. The
        /// package import route turns null package-id and platform-map-id lists into empty strings,
        /// then hands the importer to SqlDataPipeline.DoCrawl, whose UserId is the caller's id.
        /// </summary>
        private static Dictionary<string, Route> Restore() => new Dictionary<string, Route>
        {
            { "/Restore/addRestoreItems", Route.Of<RestoreItemsRequest>((c, r) => new Restore().addRestoreItems(r.request, null, r.addToIndex)) },
            { "/Restore/startRestoreProcess", Route.Of<CVGuiDataContract.StartPowerRestoreReq>((c, r) => new Restore().startRestoreProcess(r)) },
            { "/Restore/restoreByGResultItem", Route.Of<RestoreItemsRequest>((c, r) => new Restore().restoreByGResultItem(r.restoreItems, r.container, c.User.userGuid)) },
            { "/Restore/restoreByReviewSetID", Route.Of<RestoreByReviewSetIDReq>((c, r) => new Restore().restoreByReviewSetID(r)) },
            { "/Restore/RetrieveIem", Route.Of<OpenFileReq>((c, r) => new Restore().RetrieveIem(r)) },
            { "/Restore/RestoreItem", Route.Of<OpenFileReq>((c, r) => new Restore().RestoreItem(r)) },
            { "/RetrieveItemFromNFSStore/StartRetrieve", Route.Of<RestoreNFSItemRequest>((c, r) => Bytes(new RetrieveItemFromNFSStore(r.subClientName, r.appId, r.documentId, r.fileName) { Length = r.length }.StartRetrieve())) },
            { "/DownLoad/addDownLoadItems", Route.Of<RestoreDownloadRequest>((c, r) => new DownLoad().addDownLoadItems(r.request, null, r.addToIndex)) },
            { "/DownLoad/GetAndUpdateDownloadStatus", Route.Of<RestoreDownloadRequest>((c, r) => new DownLoad().GetAndUpdateDownloadStatus(r.downloadId)) },
            { "/DownLoad/isValidURL", Route.Of<RestoreDownloadRequest>((c, r) => new DownLoad().isValidURL(r.downloadId, r.token, r.mode)) },
            { "/DownLoad/downLoadFile", Route.Of<RestoreDownloadRequest>((c, r) => new DownLoad().downLoadFile(r.path)) },
            { "/RestoreAll/restoreAll", Route.Of<RestoreBatchRequest>((c, r) => new RestoreAll().restoreAll(r.request, default(EventOperation))) },
            { "/RestoreAll/BatchSubmission", Route.Of<RestoreBatchRequest>((c, r) => new RestoreAll().BatchSubmission(r.restoreItems, r.container, c.User.userGuid, r.restoreType, r.downLoadDesc, r.downloadContainer, null, r.forceAll, false, 0, r.grouping, r.eContext)) },
            { "/ComplianceDownloadManager/Download", Route.Of<RestoreManagerRequest>((c, r) => new ComplianceDownloadManager().Download(r.request, c.User.userGuid)) },
            { "/ComplianceDownloadManager/RetryDownload", Route.Of<RestoreManagerRequest>((c, r) => new ComplianceDownloadManager().RetryDownload(r.downloadId, c.User.userGuid)) },
            { "/DownloadManager/OnDownloadJobComplete", Route.Of<RestoreManagerRequest>((c, r) => DownloadManager.OnDownloadJobComplete(r.callback, r.localeId)) },
            { "/OnlineDataDownloadManager/Download", Route.Of<RestoreManagerRequest>((c, r) => new OnlineDataDownloadManager().Download(r.request, c.User.userGuid)) },
            { "/OnlineDataDownloadManager/ExportOnlineData", Route.Of<RestoreManagerRequest>((c, r) => new OnlineDataDownloadManager().ExportOnlineData(r.downloadId, r.container, r.request)) },
            { "/OnlineDataDownloadManager/TriggerDeleteOnlineData", Route.Of<RestoreManagerRequest>((c, r) => new OnlineDataDownloadManager().TriggerDeleteOnlineData(r.request.listOfItems, c.User.userId, c.User.userGuid, out int deleted)) },
            { "/EmailXMLDownloadManager/Download", Route.Of<RestoreManagerRequest>((c, r) => EmailXMLDownloadManagerFactory.getInstance().Download(r.request, c.User.userGuid)) },
            { "/PostProcessDownloadImpl/PostProcess", Route.Of<DM2ContentIndexingMsg.PostProcessDownloadReq>((c, r) => PostProcessDownloadImpl.PostProcess(r)) },
            { "/GetCIFile/getDownloadFile", Route.Of<OpenFileReq>((c, r) => new GetCIFile { userId = c.User.userId }.getDownloadFile(r)) },
            { "/GetCIFile/getFileStream", Route.Of<RestoreFileRequest>((c, r) => Bytes(new GetCIFile().getFileStream(r.id))) },
            { "/GetCIFile/viewEDRMXml", Route.Of<RestoreFileRequest>((c, r) => new GetCIFile().viewEDRMXml(r.downloadId, r.userInfo, r.pageSize, r.prefix)) },
            { "/SolrPackageImporterWebServer/executeSP", Route.Of<RestorePackageRequest>((c, r) => new SqlDataPipeline { UserId = c.User.userId }.DoCrawl(new SolrPackageImporterWebServer(new ExtendedHostInfo(r.host) { hostTimeZoneName = r.hostTimeZoneName })
                { opType = r.opType, PackageIDs = r.packageIDs ?? string.Empty, PkgPlatformMapIDs = r.pkgPlatformMapIDs ?? string.Empty, softDelete = r.softDelete })) },
            { "/PackageReadmePreview/GetReadmePreviewAndIndex", Route.Of<RestorePackageRequest>((c, r) => { r.readme = PackageReadmePreview.GetReadmePreviewAndIndex(r.packageId, r.platformId, r.packageDownloadType, out r.errCode, out r.errMessage); return r; }) },
        };

        // A stream answer goes back as its bytes (none when there is no stream).
        private static byte[] Bytes(Stream stream)
        {
            // A null stream gives a null answer and not an empty array, so a caller can tell "no
            // stream" apart from an empty one.
            if (stream == null)
                return null;
            // The using block takes ownership of the handler's stream, so it is disposed after the
            // copy even when CopyTo throws.
            using (stream)
            using (MemoryStream bytes = new MemoryStream())
            {
                // CopyTo reads from the stream's current position to its end, so a stream that was
                // already read partway yields only the bytes that remain.
                stream.CopyTo(bytes);
                // ToArray returns exactly the bytes written: a 10-byte stream gives a 10-element
                // array, not the larger buffer capacity of the MemoryStream.
                return bytes.ToArray();
            }
        }
    }
}
