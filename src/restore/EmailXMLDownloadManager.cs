/*
 * Handles a request to download selected email items as XML. It resolves the caller's user id,
 * runs the shared download flow in mailbox mode, and turns any failure into a single error entry
 * on the response. The overridden hooks do the email-specific work: they cap active email-XML
 * restore jobs, tag each item's document id with the "emailxml-" prefix, and record a mailbox
 * owner. They also launch the restore through EmailDownloadJobManager after the base submit step,
 * reset items whose metadata does not qualify as email XML, and start a zip phase when nothing is
 * left to restore. The fields carry state between these hooks.
 */
using com.pelvevel.biz.common;
using CVGuiMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using System;
using DM2WebLib;
using System.Linq;
using WebUtil = pelvevel.utils.WebUtilities;
using LegacyGlobalInitializer = com.pelvevel.biz.legacy.GlobalInitializer;

namespace com.pelvevel.biz.restore
{
    public class EmailXMLDownloadManager : DownloadManager
    {
        #region Properties

        protected EvDebugDM2Wrapper Logger { get { return _logger; } }

        private EvDebugDM2Wrapper _logger = LegacyGlobalInitializer.getLogger();
        /// <summary>
        /// Set from the user GUID in Download before PerformDownload runs; ValidateDownloadReq and
        /// AfterSubmitRestore read it, so they see 0 when Download was not the entry point.
        /// </summary>
        private int _userId;
        /// <summary>
        /// Job id accepted in AfterSubmitRestore, used by SubmitPowerRestore to build a response
        /// when it is handed a null one.
        /// </summary>
        int _jobId;
        /// <summary>
        /// Owner of the first request item with a non-empty email owner, captured in
        /// ValidateDownloadReq and passed to EmailDownloadJobManager; stays null when no item has
        /// one.
        /// </summary>
        string _mailboxGUID;

        #endregion

        #region Constructors

        public EmailXMLDownloadManager()
        {
            //empty constructor
        }

        #endregion

        #region Public methods

        public override DownloadResp Download(DownloadRequest downloadReq, string userGuid)
        {
            string functionName = "EmailsDownloadManager:Download";
            DownloadResp response = new DownloadResp();

            try
            {
                this.UserGuid = userGuid;
                _userId = DM2WebDB.dmSecurity.getUserIdFromUserGuid(this.UserGuid);

                response = PerformDownload(downloadReq, SiteMode.MAILBOXPAGE);
            }
            catch (Exception ex)
            {
                _logger.logException(functionName, ex);

                response.errList = new System.Collections.Generic.List<DM2ContentIndexingDataContract.Error>()
                {
                    new DM2ContentIndexingDataContract.Error()
                    {
                        // A DownloadException keeps its own code, while any other exception is
                        // reported as 1003 with its message. If PerformDownload threw, the
                        // response is the empty one created above, so this error list is its only
                        // content.
                        errorCode = (ex is DownloadException) ? (int)((DownloadException)ex).ErrorCode : 1003,
                        errLogMessage = ex.Message
                    }
                };
            }

            return response;
        }

        #endregion

        #region Protected Methods
        protected override void CreateDownloadType(DownloadRequest downloadReq)
        {
            // Email XML is always a multi-item download, which SubmitPowerRestore tests before it
            // starts the zip phase.
            downloadType = new MultiItemDownload();
        }


        protected override void FillDownloadRequest(DownloadRequest downloadReq, string retryOptionXML)
        {
            throw new NotSupportedException();
        }

        protected override string GetRetryOptionXML(DownloadRequest downloadReq)
        {
            // Email XML downloads produce no retry options.
            return string.Empty;
        }

        /// <summary>
        /// Gets the documentId for Search. For emailxml, it removes the sequencing text and returns the 
        /// actual GUID which will be used for search
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected string GetDocumentIdForSearch(string input)
        {

            if (input == null)
                return null;

            // Replace removes every occurrence, not only a leading one: "emailxml-abc" becomes
            // "abc".
            return input.Replace("emailxml-", String.Empty);
        }

        /// <summary>
        /// Gets the documentId for XML printing. For emailxml, it appends the sequencing text to the 
        /// GUID and returns this. If the input already contains the sequence, then returns the same
        /// GUID back
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected string GetDocumentIdForRestoreToXml(string input)
        {
            string prefix = "emailxml-";

            if (input == null)
                return null;

            // "abc" becomes "emailxml-abc", while "emailxml-abc" is returned unchanged, so
            // applying this twice never doubles the prefix.
            return (!input.StartsWith(prefix)) ? prefix + input : input;
        }

        protected override void ValidateDownloadReq(DownloadRequest downloadReq)
        {
            var jobs = new EmailRestoreXmlUtilities().GetRestoreEmailXmlJobs(WebUtil.getDestinationClientID(false), JobManagerDataContract.JobListCategory.ACTIVE, _userId);
            var allowedActiveJobCount = (int)dmConf.GetMaxEmailsRestoreJobAllowedNumber();
            // If the job list is null, the lifted comparison is false and the request passes. With
            // a configured limit of 3 and three active jobs, 3 >= 3 holds and error 15502 is
            // thrown.
            if (jobs?.Count >= allowedActiveJobCount)
            {
                throw new DownloadException(15502u, string.Format("There are {0} requests being processed at the moment. No more request is allowed. ", jobs.Count) + "Please submit your request later");
            }

            base.ValidateDownloadReq(downloadReq);
            // Every item gets the prefix unconditionally, and turboGuid is set to the new document
            // id, so both fields carry the form FetchMetaDataInfo checks with StartsWith.
            downloadReq.listOfItems.resultItem.ForEach(item => { item.documentId = "emailxml-" + item.documentId; item.turboGuid = item.documentId; });
            // Takes the first item with a non-empty owner; null-conditional access makes the
            // result null when no item matches.
            _mailboxGUID = downloadReq.listOfItems.resultItem.Find(t => !string.IsNullOrEmpty(t.appSpecific?.eMail?.owner))?.appSpecific.eMail.owner;
            _logger.DebugLvl(nameof(EmailXMLDownloadManager) + ":" + "BeforeSubmitRestore", 5, "Mailbox GUID: [" + _mailboxGUID + "]");
        }

        protected override DownloadResp SubmitPowerRestore(DownloadRequest downloadReq, DownloadResp response, SiteMode mode, bool folderRestore)
        {
            // checking whether all the items are restored, indicated by the status code in download response.
            if (response.jobId == 0 && this.downloadType is MultiItemDownload)
            {
                _logger.DebugLvl("EmailsDownloadManager:SubmitPowerRestore", 5, "All items are already restored. Starting zip phase");

                RestoreUtilities ru = new RestoreUtilities();
                // A jobId of 0 on a multi-item download means nothing is left to restore, so the
                // download goes straight to zip creation and an informational 9507 entry is
                // appended to errList.
                ru.StartRestoreToZIP(response.downloadId, mode, UserGuid, null, false);

                if (response.errList == null)
                    response.errList = new System.Collections.Generic.List<DM2ContentIndexingDataContract.Error>();

                response.errList.Add(global::com.pelvevel.biz.common.utils.AddError(9507, "Restore to Zip started successfully..", "EmailsDownloadManager:SubmitPowerRestore"));
            }
            else
            {
                // Otherwise the response passes through unchanged; only a null response is
                // replaced by one carrying the job id stored in AfterSubmitRestore.
                response = response ?? new DownloadResp() { jobId = _jobId };
                _logger.DebugLvl("EmailsDownloadManager:SubmitPowerRestore", 5, $"Restore job: [{response.jobId}]");
            }

            return response;
        }

        protected override void AfterSubmitRestore(string downloadId, string userguid, int jobId, InsertPowerRstSearchPathReq prsItem)
        {
            base.AfterSubmitRestore(downloadId, userguid, jobId, prsItem);
            // The base step runs first, then the email job manager launches the restore with the
            // user id, search-path item, download id, job id and mailbox owner.
            var restResponse = new EmailDownloadJobManager(_userId, prsItem, downloadId, (uint)jobId, _mailboxGUID).LauchJob();
            // Launch succeeds only when the first returned job id parses as a long equal to jobId.
            // A null response, an empty list, a non-numeric id or a different id all raise
            // DownloadException 1007.
            if (restResponse == null || !(restResponse.jobIds?.Count > 0) || !long.TryParse(restResponse.jobIds[0], out var newjobId) || newjobId != jobId)
                throw new DownloadException(1007u, $"Failed to submit restore job");
            _jobId = jobId;
        }


        protected override void FetchMetaDataInfo(DownloadRequest downloadReq)
        {
            GetResultItemsMetaDataReq input = new GetResultItemsMetaDataReq() { input = downloadReq.listOfItems };

            // Keys the request's current document ids by aFileId, aFileOffset and commcellNo
            // concatenated; ToDictionary throws if two items produce the same key.
            var dicItem = downloadReq.listOfItems.resultItem.ToDictionary(k => $"{k.aFileId}{k.aFileOffset}{k.commcellNo}", k => k.documentId);

            GResultItems output = new global::com.pelvevel.biz.search.SearchUtils().GetDataContractResultItemsMetaData(input, true);
            output?.resultItem?.ForEach(t =>
            {
                // An item is reset when its turboGuid or documentId lacks the emailxml prefix, or
                // when its destination path names a non-.xml file; an absent destination path does
                // not trigger a reset.
                if (!t.turboGuid.StartsWith("emailxml") || !t.documentId.StartsWith("emailxml") || IsNotValidDownloadItem(t.metaData?.destinationPath))
                {
                    t.ResultItemID = string.Empty;
                    t.metaData = null;
                    t.restoreStatus = 0;
                    // Recovers the request's document id through the same composite key; the
                    // indexer throws if the metadata result holds an item the request did not
                    // contain.
                    t.documentId = dicItem[$"{t.aFileId}{t.aFileOffset}{t.commcellNo}"];
                    t.turboGuid = t.documentId;
                }
            });
            // The metadata result replaces the request list; a null result leaves listOfItems
            // null.
            downloadReq.listOfItems = output;
        }

        /// <summary>
        /// True only for a non-empty path whose extension differs from ".xml" by ordinal
        /// comparison. "a\\m.eml" and "a\\m.XML" return true, while "a\\m.xml", "" and null return
        /// false.
        /// </summary>
        internal static bool IsNotValidDownloadItem(string destPath) => !string.IsNullOrEmpty(destPath) && System.IO.Path.GetExtension(destPath) != ".xml";
        #endregion
    }
}
