/*
 * Runs compliance downloads (zip, PST, NSF and other restore types) by overriding hooks of the
 * base download manager. Download records the caller and the site mode, copies container details
 * from the compliance request, and passes the request to the base PerformDownload. Errors come
 * back in the response's error list instead of being thrown. For zip, PST and NSF types,
 * BeforeSubmitRestore either indexes the items into the review set or expands their metadata
 * before submitting. After a submission that yields an id, it stores a download attribute on the
 * download record. Retry options round-trip the compliance data through XML, and
 * BulkJobDownloadManager splits item submission from restore start for bulk jobs.
 */
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.pelvevel.biz.search;
using DM2WebLib;
using Newtonsoft.Json;
using AppDataContract;
using XmlManagedMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using CvEntitiesMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.security;
using CloudServerType = AppMsg.CloudServerType;
using CIServer = DM2ContentIndexingDataContract.CIServer;
using Container = DM2ContentIndexingDataContract.Container;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;
using SiteMode = DM2ContentIndexingDataContract.SiteMode;

namespace com.pelvevel.biz.restore
{
    public class ComplianceDownloadManager : DownloadManager
    {
        /// <summary>
        /// Set to true by SetContainerDetails when the originating container is null or has an
        /// empty guid; AddItemsToRSOLR reads it to decide whether indexing is attempted at all.
        /// </summary>
        protected bool isFromSearchPage = false;
        
        /// <summary>
        /// Set from the request's mode in Download and passed into the search request that
        /// ExpandItemInformation builds, so Download must run before that method.
        /// </summary>
        protected SiteMode curRequestForSite;
        
        /// <summary>
        /// Set to INDEXED by AddItemsToRSOLR on the indexing path and when the request is not from
        /// the search page; the indexing-disabled path leaves it untouched. BeforeSubmitRestore
        /// reads it after the base submission.
        /// </summary>
        protected EDMDownloadAttribute downloadAttr;
        public ComplianceDownloadManager()
        {
        }

		#region Authorization
		/// <summary>
		/// The download type's check, which uses the current container details, runs before the
		/// base check, so container details must already be set.
		/// </summary>
		protected override void ValidateUserAccess(string userGuid)
		{
			downloadType.ValidateUserAccess(containerDetails,userGuid);
			base.ValidateUserAccess(userGuid);
		}
		#endregion

		/// <summary>
		/// Items are indexed only when the request comes from the search page, meaning the
		/// originating container has no guid. The return value carries expanded items, which
		/// BeforeSubmitRestore passes on to the restore.
		/// </summary>
		protected virtual GResultItems AddItemsToRSOLR(GResultItems items, Container container)
        {
            string FUNC_NAME = "BaseDownloadMgr::AddItemsToRSOLR";
            ReviewSetIndexStore reviewSetIndex = new ReviewSetIndexStore();

            if (isFromSearchPage)
            {
                // Whether add-to-index is disabled is decided by the settings, given whether the
                // items are cloud-mode data. When it is disabled, the items are replaced by their
                // full search metadata instead of being written to the review set core.
                if (dmSetting.IsAddToIndexDisabledForPowerRestores(Restore.IsCloudModeData(items)))
                {
                    GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 1, "Skipped adding items information to review set core.");
                    items = ExpandItemInformation(items);
                }
                else
                {
                    downloadAttr = EDMDownloadAttribute.INDEXED;
                    // An insert failure is only logged at debug level; downloadAttr stays INDEXED
                    // and the original items are returned unchanged.
                    DM2ContentIndexingMsg.CVSearchResp response = reviewSetIndex.InsertItems(items, container);
                    if (response != null && response.errList != null && response.errList.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 1, "Failed to add entries to review set core ");
                    }
                }
            }
            else
            {
                downloadAttr = EDMDownloadAttribute.INDEXED;
            }
            return items;
        }
        /// <summary>
        /// Precondition: items has at least one result item, because the cloud id is read from the
        /// first one. Throws if no logged-in user with a guid is found. Every other failure returns
        /// the input items unchanged.
        /// </summary>
        private GResultItems ExpandItemInformation(GResultItems items)
        {
            string FUNC_NAME = "ComplianceDownloadManager:ExpandItemInformation";
            DM2ContentIndexingDataContract.CVSearchReq getSearchReq = new DM2ContentIndexingDataContract.CVSearchReq();
            CIServer server = new CIServer();
            server.cloudID = items.resultItem[0].cloudId;
            server.serverType = CloudServerType.eSolrCloud;

            string userGuid = string.Empty;
            UserEntity li;
            LogInInfo.GetLoggedInUserInfo(out li);

            if (li != null && !string.IsNullOrEmpty(li.userGUID))
            {
                userGuid = li.userGUID;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 1, "Unable to find logged-in user.");
                throw new Exception("Failed to determine logged-in user.");
            }            
            // The request asks for a start of 0, with rows equal to the input count, limited to
            // the input items' document ids. The converter builds a message-type request, and
            // GenericConverter maps it to the data contract type that SearchImpl accepts.
            getSearchReq = (DM2ContentIndexingDataContract.CVSearchReq)GenericConverter.Convert(
                new SearchRequestConverter(
                        "*",
                        curRequestForSite,
                        userGuid,
                        0,
                        items.resultItem.Count,
                        items.resultItem.Select(item => item.documentId).ToList()
                    ).getNewRequest(),
                typeof(DM2ContentIndexingMsg.CVSearchReq), typeof(DM2ContentIndexingDataContract.CVSearchReq)
                );

            GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 3, "Built search request in order to fetch full meta-data of requested items");

            DM2ContentIndexingDataContract.CVSearchResp response = null;
            // Any exception from the search is turned into a response holding a single error with
            // code 1003, so the checks below always have a response to inspect.
            try
            {
                response = new SearchImpl().Search(getSearchReq);
            }
            catch
            {
                response = new DM2ContentIndexingDataContract.CVSearchResp()
                {
                    errList = new List<DM2ContentIndexingDataContract.Error>()
                    {
                        new DM2ContentIndexingDataContract.Error()
                        {
                            errorCode = 1003
                        }
                    }
                };
            }
            bool isError = (response.errList != null && response.errList.Count > 0) ? true : false;

            // The search result replaces the input only when no errors are reported and the hit
            // count equals the input count exactly. For example, 10 requested and 9 found keeps
            // the original 10 items and logs that some were not found.
            if (response != null && !isError && response.searchResult != null && response.searchResult.resultItem != null && response.searchResult.resultItem.Count > 0 && response.searchResult.resultItem.Count == items.resultItem.Count)
            {
                GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 3, "All items found in source search engine");
                items = response.searchResult;
            }
            else
            {
                if (isError)
                {
                    GlobalInitializer.getLogger().Error(FUNC_NAME, "Search error occurred: [{0}]", response.errList[0].errLogMessage);
                }
                else
                {
                    GlobalInitializer.getLogger().Error(FUNC_NAME, "Unable to find some or all of input items in source search engine.");
                }
                GlobalInitializer.getLogger().Error(FUNC_NAME, "If current operation is export operation, actions such as view failed items may not work.");
            }
            return items;
        }
        private string ProcessSolrCloudDocumentId(string str)
        {
            int index = -1;
            if ((index = str.IndexOf("!")) > 0)
            {
                str = str.Substring(index + 1);
            }
            return str;
        }

        protected override void BeforeSubmitRestore(ref string downloadId, ResultItemData resultItemData , string userGuid)
        {
            String FUNC_NAME = "ComplianceDownloadManager:BeforeSubmitRestore";

            // Only these three download types take part in review-set indexing and in the
            // attribute update after submission; every other type goes straight to the base
            // submission.
            bool isSupportedType = downloadType is ZipDownload || downloadType is PSTDownload || downloadType is NSFDownload;

            if (isSupportedType)
            {
                //add to RSOLR
                resultItemData.ResultItems = AddItemsToRSOLR(resultItemData.ResultItems, containerDetails.resultSetContainer);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 2, "Add to review set not applicable");
            }
            //Before you submit to core
            base.BeforeSubmitRestore(ref downloadId, resultItemData, userGuid);

            // An empty downloadId after the base call means no download record exists to update,
            // so the attribute step is skipped.
            if (isSupportedType && !string.IsNullOrEmpty(downloadId))
            {
                //update proper status
                if (downloadAttr != EDMDownloadAttribute.NONE)
                {
                    dmDownload download = new dmDownload();
                    download.UpdateDownloadAttribute(downloadId, downloadAttr);
                }
            }
        }
        /// <summary>
        /// Must run before AddItemsToRSOLR and ValidateUserAccess, since both read containerDetails
        /// and the flag set here.
        /// </summary>
        protected void SetContainerDetails(ComplianceDownloadRequest compData)
        {
            containerDetails.resultSetContainer = compData.originatingContainer;
            if (containerDetails.resultSetContainer == null || string.IsNullOrEmpty(containerDetails.resultSetContainer.containerGuid))
            {
                isFromSearchPage = true;
            }
            containerDetails.downloadContainer = compData.destContainer;
            containerDetails.downloadDesc = compData.downLoadDesc;
			containerDetails.groupingField = compData.grouping;
		}

		/// <summary>
		/// Only populated options become entries, and a null options object yields an empty
		/// dictionary. For example, link "x" with retention set to 30 gives {0:"x", 2:"30"}. With
		/// isretentionInDaysSet false, key 2 is left out even if retentionInDays is non-zero.
		/// </summary>
		public static Dictionary<int, string> BuildDownloadOptions(DownloadOptions downloadOptions)
		{
			Dictionary<int, string> downloadOptionsDict = new Dictionary<int, string>();

			if (!String.IsNullOrEmpty(downloadOptions?.downloadLink))
			{
				downloadOptionsDict[0] = downloadOptions.downloadLink;
			}
			if (downloadOptions?.isretentionInDaysSet == true)
			{
				downloadOptionsDict[2] = downloadOptions.retentionInDays.ToString();
			}

			return downloadOptionsDict;
		}

		protected override void SetDownloadOptions(DownloadRequest downloadReq)
		{
			// Null-conditional access lets a request without compliance data or options still
			// assign an empty dictionary instead of throwing.
			this.downloadType.DownloadOptions = BuildDownloadOptions(downloadReq?.complianceData?.options);
		}

		protected override void CreateDownloadType(DownloadRequest req)
        {
            // The restore type chooses the concrete download type, which BeforeSubmitRestore and
            // FetchMetaDataInfo later test.
            downloadType = DownloadFactory.CreateDownloadType(req.complianceData.restoreType);
        }
        /// <summary>
        /// Only the compliance data is stored, so a retry rebuilds the request from it in
        /// FillDownloadRequest. Returns null when encoding fails, after logging the error.
        /// </summary>
        protected override string GetRetryOptionXML(DownloadRequest downloadReq)
        {
            Object retryOptionObject = new ComplianceDownloadRetryOptions()
            {
                complianceData = downloadReq.complianceData
            };
            try
            {
                return (XMLEncoder.encode(retryOptionObject));
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().Error("GetRetryOptionXML", "Failed to encode retry options to string {0}", ex.Message);
                return null;
            }
        }
        protected override bool UpdateDownloadRetryOption(string downloadId, string retryOption)
        {
            return new dmDownload().UpdateRetryOption(downloadId, retryOption);
        }
        /// <summary>
        /// Decodes the XML that GetRetryOptionXML produced and replaces the request's compliance
        /// data with the decoded copy.
        /// </summary>
        protected override void FillDownloadRequest(DownloadRequest downloadReq, string retryOptionXML)
        {
            var retryOption = new ComplianceDownloadRetryOptions();
            XMLDecoder.ReadXml(retryOptionXML, retryOption);
            downloadReq.complianceData = new ComplianceDownloadRequest();
            downloadReq.complianceData = retryOption.complianceData;
        }
        public virtual GResultItems GetResultsItemMetaData(GetResultItemsMetaDataReq req)
        {
            // Delegates to the base GetMetaData with a fixed false flag.
            return GetMetaData(req , false);
        }
        protected override void PrintDownloadReq(DownloadRequest downloadReq)
        {
            // Throws DownloadException code 1001 when compliance data is missing; otherwise logs
            // item count, user, mode, restore type, description and grouping at debug level 4.
            if (downloadReq.complianceData == null)
            {
                throw new DownloadException(1001 , "ComplianceData is null in downloadrequest");
            }
            GlobalInitializer.getLogger().DebugLvl("PrintDownloadReq", 4,
                String.Format("=======Input params ...=======\n\t\tresultItem Count  : [{0}],userGuid : [{1}] \t\tmode : [{2}] ,  restoreType : [{3}] ,  \t\t downloadDesc : [{4}] , groupingField : [{5}]",
                downloadReq.listOfItems.resultItem.Count, UserGuid, downloadReq.complianceData.mode, downloadReq.complianceData.restoreType, downloadReq.complianceData.downLoadDesc, downloadReq.complianceData.grouping.ToString()
                    ));
        }
        public override DownloadResp Download(DownloadRequest downloadReq, string userGuid)
        {
            String FUNC_NAME = "ComplianceDownLoad:Download";
            DownloadResp response = new DownloadResp();

            // The response is created before the try, so both catch blocks can append errors to
            // it.
            try
            {
                this.UserGuid = userGuid;
                this.curRequestForSite = downloadReq.complianceData.mode;
                SetContainerDetails(downloadReq.complianceData);
                response = PerformDownload(downloadReq, downloadReq.complianceData.mode , false); 
            }
            catch (DownloadException ex)
            {
                // A DownloadException keeps its own code and message in the returned error, while
                // any other exception is reported with code 1003 and its message.
                GlobalInitializer.getLogger().logException(FUNC_NAME, ex);
                DM2ContentIndexingDataContract.Error err = utils.AddError((int)ex.ErrorCode, ex.ErrorMessage, FUNC_NAME);
                if (response.errList == null) response.errList = new List<DM2ContentIndexingDataContract.Error>();
                response.errList.Add(err);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(FUNC_NAME, ex);
                DM2ContentIndexingDataContract.Error err = utils.AddError(1003, ex.Message, FUNC_NAME);
                if (response.errList == null) response.errList = new List<DM2ContentIndexingDataContract.Error>();
                response.errList.Add(err);
            }
            return response;
        }
		protected override void FetchMetaDataInfo(DownloadRequest downloadReq)
		{
			String FUNC_NAME = "ComplianceDownloadManager:FetchMetaDataInfo";

            // NSF downloads skip the base metadata fetch entirely; every other file type uses the
            // base behaviour.
            if (downloadType.DownloadFileType != EDMDownloadFileType.DMDFILETYPE_NSF)
            {
                base.FetchMetaDataInfo(downloadReq);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(FUNC_NAME, 3, "Skipped meta-data call for current restore type: [{0}]", EDMDownloadFileType.DMDFILETYPE_NSF.ToString());
            }
		}
	}
    /// <summary>
    /// Lets a bulk job add items to an existing download and start the restore as separate calls.
    /// The job id, download id and retrieve context are supplied through write-only properties.
    /// </summary>
    public class BulkJobDownloadManager : ComplianceDownloadManager
     {
        protected int currentJobId;
        protected string currentDownloadId = string.Empty;
        internal int JobId
        {
            set { currentJobId = value; }
        }
        internal string DownloadId
        {
            set { currentDownloadId = value; }
        }
        internal ERetrieveAllContext Context
        {
            set { this.retrieveContext = value; }
        }
        /// <summary>
        /// Uses currentJobId and currentDownloadId as they are at call time, so JobId and
        /// DownloadId need to be set first. Also sets container details, which StartRestore does
        /// not do.
        /// </summary>
        public DownloadResp SubmitItems(DownloadRequest downloadReq)
        {
            SetContainerDetails(downloadReq.complianceData);
            return AddDownloadItems(downloadReq, currentJobId, currentDownloadId);
        }
        /// <summary>
        /// Throws DownloadException 1001 on null input. It then turns off the monitor flag, builds
        /// the download type from the restore type, and submits the power restore in the request's
        /// mode.
        /// </summary>
        public DownloadResp StartRestore(DownloadRequest downloadreq, DownloadResp response)
        {
            if (downloadreq == null || downloadreq.complianceData == null)
            {
                throw new DownloadException(1001, "Invalid input..NULL data provided");
            }

            bStartMonitor = false;

            CreateDownloadType(downloadreq);
            return SubmitPowerRestore(downloadreq , response , downloadreq.complianceData.mode , false);
        }
    }

	/// <summary>
	/// Exception type carrying a message and an optional inner exception; it adds no members beyond
	/// System.Exception.
	/// </summary>
	public class IncorrectRestoreCredentialException : System.Exception
	{
		public IncorrectRestoreCredentialException()
		{ }
		public IncorrectRestoreCredentialException(string message) : base(message)
		{ }
		public IncorrectRestoreCredentialException(string message, Exception inner) : base(message, inner)
		{ }
	}

	/// <summary>
	/// Same shape as the exception above: message and optional inner exception only.
	/// </summary>
	public class MissingRestoreCredentialException : System.Exception
	{
		public MissingRestoreCredentialException()
		{ }
		public MissingRestoreCredentialException(string message) : base(message)
		{ }
		public MissingRestoreCredentialException(string message, Exception inner) : base(message, inner)
		{ }
	}

	/// <summary>
	/// Same shape: message and optional inner exception only, with no additional state.
	/// </summary>
	public class RestoreLocationConnectException : System.Exception
	{
		public RestoreLocationConnectException()
		{ }
		public RestoreLocationConnectException(string message) : base(message)
		{ }
		public RestoreLocationConnectException(string message, Exception inner) : base(message, inner)
		{ }
	}

	/// <summary>
	/// Same shape: message and optional inner exception only, with no additional state.
	/// </summary>
	public class InvalidDestinationPathException : System.Exception
	{
		public InvalidDestinationPathException()
		{ }
		public InvalidDestinationPathException(string message) : base(message)
		{ }
		public InvalidDestinationPathException(string message, Exception inner) : base(message, inner)
		{ }
	}
}
