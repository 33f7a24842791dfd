/*
 * Serves HTML previews of package readmes for the download center, backed by a search index. When
 * a preview is asked for, the readme's last write time and the index entry are compared with the
 * package publish time. A stale or missing entry makes a fresh preview: the readme is read from a
 * local, share or content-store repository, copied locally if needed, and passed to the extraction
 * service. The result is then pushed to the index. Otherwise the stored preview is read back from
 * the index. All methods share the URLs, work folder, client id and timeout set once by the static
 * constructor, and report failures as numeric codes rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Xml;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using com.pelvevel.biz.helper;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using static com.pelvevel.biz.search.SearchImplDownloadCenter;
using pelvevel.utils;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.DownloadCenter;
using DM2WebLib;
using DM2WebLib.UnManagedWrappers;
using DM2WebLib.Utils;
using CheckCredentialResp = DM2ContentIndexingDataContract.CheckCredentialResp;

namespace com.pelvevel.biz.downloadCenter
{
    /// <summary>
    /// Being static, every caller in the process shares one set of URLs, work folder and query
    /// layer, all set once by the static constructor before any member runs.
    /// </summary>
    public static class PackageReadmePreview
    {
        #region Private members and methods

        /// <summary>
        /// Folder under the restore path that holds readme copies, content-store downloads and one
        /// output folder per extraction request; each item gets a new GUID name so concurrent
        /// requests never share a path.
        /// </summary>
        private static string tempWorkDir;
        /// <summary>
        /// Base URL of the readme preview core; selects, updates and deletes for the fields
        /// previewhtml, readmecontent and extractingat all go here, keyed by
        /// packageplatformmappingid.
        /// </summary>
        private static string previewEngineURL;
        /// <summary>
        /// Base URL of the main download-center core, which receives only the readmecontent field,
        /// and only when content search is enabled.
        /// </summary>
        private static string downloadCenterEngineURL;
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, the "5 MB" named in the error text; the check is
        /// inclusive, so a file of exactly 5,242,880 bytes passes. It is applied before copying a
        /// share file, to local files, and again inside InvokePreviewGenerationTool.
        /// </summary>
        private static int README_FILE_SIZE_LIMIT = 5*1024*1024;
        /// <summary>
        /// Used only as the timeout of the XML fetch in GetIndexedReadmePreview; the other HTTP
        /// calls here do not pass it.
        /// </summary>
        private static int timeoutMS;
        /// <summary>
        /// Client id of this web server; a readme in a repository of server type 1 is readable only
        /// when that repository's client id equals this value, otherwise code 11563 results.
        /// </summary>
        private static int destinationClientID;
        /// <summary>
        /// Query builder used by IsReadmeIndexed to form the id and range clauses.
        /// </summary>
        private static IQueryLayer queryLayer;
        private static EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

        /// <summary>
        /// Runs once before the first member is used; if any step throws, the type fails to
        /// initialise and every later call throws a TypeInitializationException instead of
        /// returning an error code.
        /// </summary>
        static PackageReadmePreview()
        {
            // The work folder sits beside restored items in the configured restore path, under a
            // fixed subfolder name.
            tempWorkDir =
                Path.Combine(dmConf.getRestoreFolderPath(dmConf.getFocus()), @"DownloadCenterReadmePreviews");
            // Created up front so every later Path.Combine on tempWorkDir points at a folder that
            // exists when files are copied or downloaded into it.
            if (!Directory.Exists(tempWorkDir))
            {
                Directory.CreateDirectory(tempWorkDir);
            }

            // Preview core URL: server URL plus the fixed core path; used with /select and
            // /update.
            previewEngineURL = string.Format("{0}/solr/downloadcenterreadme",DownloadCenterEngine.cIServerURL);
            // Main core URL: server URL plus the configured context; used only for readme content
            // updates.
            downloadCenterEngineURL = string.Format("{0}/{1}", DownloadCenterEngine.cIServerURL,DownloadCenterEngine.context);
            // Read once and cached, so a change of this server's client id needs a process restart
            // to take effect here.
            destinationClientID = WebUtilities.getDestinationClientID(false);
            // Plain Solr query layer; DeleteReadmePreview builds its own boolean-query layer per
            // call instead of using this one.
            queryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.eSolr, QueryLayerType.solr, false, false);
            // The setting is read in milliseconds and applied only to GetIndexedReadmePreview.
            timeoutMS = dmSetting.GetIntegerDMSetting("DOWNLOAD_CENTER_HANDLER_TIMEOUT", 10 * 1000); // 10 seconds default timeout
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns preview HTML, or an empty string, with errCode 0 meaning success. The platform
        /// row and publish time come from the database, the readme's write time from
        /// TryGetItemMetaData, and index freshness from IsReadmeIndexed. If regeneration is needed,
        /// GenerateReadmePreview runs, and on success the DB timestamp is stamped and the files
        /// pushed; otherwise the indexed copy is read. Every failure is folded into errCode and
        /// errMessage, and nothing is thrown.
        /// </summary>
        public static string GetReadmePreviewAndIndex(int packageId, int platformId, string packageDownloadType, out int errCode, out string errMessage)
        {
            // Starts empty so every early exit and error branch returns an empty string rather
            // than null.
            string readme = string.Empty;
            errCode = 0;
            errMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(previewEngineURL))
                {
                    errCode = 11559;
                    errMessage = "Preview engine information not found. Please try again later";
                    return readme;
                }

                // Filled by the database call and used as the freshness baseline for both the file
                // time test and the index query.
                DateTime packagePublishDate;
                // Get platform package info
                DCPlatform platformPackage = (new dbPackage()).GetPackagePlatformInfo(packageId, platformId, packageDownloadType, out packagePublishDate);
                // No platform row means no repository or location to work with, so nothing else
                // runs; a row without a readme location fails the same way with its own code.
                if (platformPackage == null)
                {
                    errCode = 10082;
                    errMessage = "Package not found";
                }
                else if (string.IsNullOrEmpty(platformPackage.readMeLocation))
                {
                    errCode = 11566;
                    errMessage = "Readme not set for package";
                }
                else
                {
                    DateTime lastReadmeUpdateTime;
                    // Asks for readme metadata without a checksum, so only the UTC last write time
                    // is read. On any failure that value stays DateTime.MinValue and the error is
                    // only logged, so the decision below falls back to the index check alone.
                    Error err = TryGetItemMetaData(platformPackage, true, out _, out lastReadmeUpdateTime);
                    if (err != null && err.errorCode > 0)
                        logger.Error("PackageReadmePreview::GetReadmePreviewAndIndex", err.errLogMessage);
                    // Regenerate when the file was written after the package was published, or
                    // when the index lacks a doc stamped at or after that publish time. Example:
                    // publish time T and readme written at T+2h gives a rebuild even if indexed; a
                    // readme written at T-1h that is indexed after T is served from the index.
                    if ((lastReadmeUpdateTime != DateTime.MinValue && lastReadmeUpdateTime > packagePublishDate) || !IsReadmeIndexed(platformPackage.pkgPlatformMapId, packagePublishDate))
                    {
                        // Generate preview
                        string localReadmePath, contentFilePath;
                        // GenerateReadmePreview reloads the platform row itself, passing an empty
                        // download type, and hands back the tool's preview and content file paths
                        // through its out parameters.
                        readme = GenerateReadmePreview(packageId, platformId, out errCode, out localReadmePath, out contentFilePath);

                        // Only a successful generation stamps the DB and pushes to the index, so a
                        // failed attempt leaves both untouched and the next request tries again.
                        if (errCode == 0)
                        {
                            // Updated readme modified time
                            new dbPackage().UpdatePackagePlatformReadmeUpdateTime(platformPackage.pkgPlatformMapId);

                            // Push preview and content to download center index
                            bool previewPushSuccess = PushReadmeContentAndPreview(platformPackage.pkgPlatformMapId, localReadmePath, contentFilePath);
                            // A failed push sets 11556 but keeps the freshly made preview in
                            // readme, so the caller can get a preview together with a non-zero
                            // code.
                            if (!previewPushSuccess)
                            {
                                errCode = 11556;
                            }

                            // Both paths are the tool's preview and content files, not the readme
                            // copy, which GenerateReadmePreview cleans up itself; the setting lets
                            // them be kept for debugging.
                            if (dmConf.isDeleteFile())
                            {
                                CVFile.Delete(localReadmePath);
                                CVFile.Delete(contentFilePath);
                            }
                            else
                            {
                                // Logged at level 2 so the kept file locations can be found later.
                                logger.DebugLvl("PackageReadmePreview::GetReadmePreviewAndIndex", 2, "File cleanup/delete skipped for preview path: " 
                                                + localReadmePath + " and content path: " + contentFilePath);
                            }
                        }
                    }
                    else
                    {
                        // Get preview from download center index
                        readme = GetIndexedReadmePreview(platformPackage.pkgPlatformMapId, out errCode);
                    }

                    // Any non-zero code from generation, pushing or the index read gets this one
                    // general message; the specific reason is only in the logs of the inner
                    // methods.
                    if (errCode != 0) errMessage = "Preview generation failed";
                }
            }
            catch (SearchServerTimeoutException tEx)
            {
                logger.logException("PackageReadmePreview::GetReadmePreviewAndIndex", tEx);
                errCode = 11560;
                errMessage = "Preview engine timed out. Please try again later";
            }
            catch (Exception e)
            {
                logger.logException("PackageReadmePreview::GetReadmePreviewAndIndex", e);
                errCode = 11562;
                errMessage = "Fetch readme failed with unknown error. Please try again later";
            }
            finally
            {
                // Runs on every exit, including the early return, so each failure is logged once
                // with the package and platform ids.
                if (errCode != 0) logger.DebugLvl("PackageReadmePreview::GetReadmePreviewAndIndex", 1, "ErrorCode:[{0}], ErrorMessage:[{1}] for PackageID:[{2}] PlatformID:[{3}]",
                    errCode, errMessage, packageId, platformId);
            }

            return readme;
        }

        /// <summary>
        /// Removes preview docs from the preview core, either for the given mapping ids or for
        /// every doc when deleteAll is true. A null or empty list with deleteAll false sends
        /// nothing and returns errorCode 0. An HTTP error gives code 10203 with the transport
        /// message; exceptions give 11560 or 11568.
        /// </summary>
        public static GenericResp DeleteReadmePreview(List<string> pkgPlatformIds, bool deleteAll = false)
        {
            int errorCode = 0;
            string errorMessage = string.Empty;
            string requestXml = string.Empty;
            GenericResp deleteResponse = null;
            string deleteURL = string.Empty;

            try
            {
                // Guard so an empty id list never turns into an empty delete query; deleteAll
                // alone is enough to proceed.
                if ((null != pkgPlatformIds && pkgPlatformIds.Count > 0) || deleteAll)
                {
                    // commit=true makes the deletion visible to searches as soon as the request
                    // returns.
                    deleteURL = string.Format("{0}/update?commit=true", previewEngineURL);

                    // "*:*" matches every document; it stays in force whenever deleteAll is true,
                    // even if ids were also given.
                    string queryString = "*:*";
                    // Joins the ids into one OR query on packageplatformmappingid, so a list of
                    // two ids removes docs matching either id in a single request.
                    if (!deleteAll)
                        queryString = QueryLayerFactory.GetQueryLayer(SearchProvider.eSolr, QueryLayerType.solrBooleanQuery, false, false).BuildQuery("packageplatformmappingid", pkgPlatformIds, QueryOperator.OR);

                    // Wraps the query in a delete-by-query XML body, which the update handler
                    // accepts on the same /update URL used for adds.
                    requestXml = string.Format("<delete><query>{0}</query></delete>", queryString);

                    string errMessage = string.Empty;
                    // HttpUtil.Post reports transport failures through the ref message rather than
                    // by return value, so the message is what decides success below.
                    string deleteResult = HttpUtil.Post(deleteURL, requestXml, "text/xml", ref errMessage, true);

                    // A non-blank message builds the response here, with code 10203; the finally
                    // block then keeps this object instead of building one from the catch codes.
                    if (!string.IsNullOrWhiteSpace(errMessage))
                    {
                        logger.DebugLvl("PackageReadmePreview::DeleteReadmePreview", 1, string.Format("{0}", deleteResponse));
                        deleteResponse = new GenericResp();
                        deleteResponse.errorCode = 10203;
                        deleteResponse.errorMessage = errMessage;
                    }
                    else
                    {
                        // Success only logs the raw response at level 5; the returned object is
                        // built in finally with code 0.
                        logger.DebugLvl("PackageReadmePreview::DeleteReadmePreview", 5, "Readme preview update response:[{0}]", deleteResult);
                    }
                }
            }
            catch (SearchServerTimeoutException tEx)
            {
                logger.logException("PackageReadmePreview::DeleteReadmePreview", tEx);
                errorCode = 11560;
                errorMessage = "Preview engine timed out. Please try again later";
            }
            catch (Exception e)
            {
                logger.logException("PackageReadmePreview::DeleteReadmePreview", e);
                errorCode = 11568;
                errorMessage = "Delete readme failed with unknown error. Please try again later";
            }
            finally
            {
                // The full request, URL plus body, is logged only at level 10 and only when ids
                // were given.
                if (null != pkgPlatformIds && pkgPlatformIds.Count > 0) logger.DebugLvl("PackageReadmePreview::DeleteReadmePreview", 10, "Delete request: [{0}&stream.body={1}]", deleteURL, requestXml);
                // When no HTTP error response exists, the result carries the code and message from
                // the catch blocks, or 0 and empty text on success.
                deleteResponse = deleteResponse == null ? new GenericResp { errorCode = errorCode, errorMessage = errorMessage } : deleteResponse;
                if (deleteResponse.errorCode != 0) logger.DebugLvl("PackageReadmePreview::DeleteReadmePreview", 1, "ErrorCode:[{0}], ErrorMessage:[{1}] for PackagePlatformMappingIDs:[{2}]",
                    deleteResponse.errorCode, deleteResponse.errorMessage, string.Join(",", pkgPlatformIds));
            }

            return deleteResponse;
        }

        /// <summary>
        /// Method tries to generate readme preview. Additionally, outputs paths to preview and content files.
        /// </summary>
        public static string GenerateReadmePreview(int packageID, int platformID, out int errCode, out string previewFilePath, out string contentFilePath)
        {
            // localReadmePath starts as the DB location and may be replaced by a temporary copy
            // path; dbLocalReadmePath keeps the DB value so the finally block can tell whether a
            // copy was made and must be removed.
            string localReadmePath = string.Empty;
            string previewXml = string.Empty;
            string toolError = string.Empty;
            string errorMessage = string.Empty;
            string dbLocalReadmePath = string.Empty;
            // Shared text for tool failure and unexpected exceptions.
            string generalErrorMsg = "Preview generation failed. Please try again later.";
            previewFilePath = string.Empty;
            contentFilePath = string.Empty;
            errCode = 0;

            try
            {
                // Reloads the platform row with an empty download type; unlike the caller, the
                // publish time is not needed here.
                DCPlatform readmePlatform = (new dbPackage()).GetPackagePlatformInfo(packageID, platformID, string.Empty);
                if (readmePlatform != null)
                {
                    // A null errorDetail and an errorDetail with code 0 are both taken as a valid
                    // row.
                    if (readmePlatform.errorDetail == null || readmePlatform.errorDetail.errorCode == 0)
                    {
                        localReadmePath = readmePlatform.readMeLocation;
                        if (!string.IsNullOrEmpty(localReadmePath))
                        {
                            dbLocalReadmePath = localReadmePath;    // used for cleanup at the end

                            // The repository decides how the readme is reached, so a missing
                            // repository stops the flow with 11565 just like one carrying an
                            // error.
                            if (readmePlatform.readmeRepository != null)
                            {
                                DCPackageRepository readmeRepository = readmePlatform.readmeRepository;
                                if (readmeRepository.errorDetail == null || readmeRepository.errorDetail.errorCode == 0)
                                {
                                    // The same variable is passed as source and as out; on failure
                                    // the out value is the untouched source path, so the cleanup
                                    // test in finally sees equal paths and deletes nothing.
                                    errCode = MakeReadMeCopyIfNeeded(localReadmePath, readmePlatform, out localReadmePath);
                                    PreviewRequest readmePreviewReq = null;

                                    if (errCode == 0)
                                    {
                                        // Execute external tool
                                        string outputDir = Path.Combine(tempWorkDir, Guid.NewGuid().ToString());
                                        // Each request gets its own output folder under
                                        // tempWorkDir, named by a new GUID, so concurrent previews
                                        // of the same package do not overwrite each other's files.
                                        PreviewResponse response = InvokePreviewGenerationTool(
                                            localReadmePath, outputDir, out toolError, out errCode, out readmePreviewReq);
                                        // The tool's text and preview paths are copied out even
                                        // when the tool failed; they may then be empty, and
                                        // PushReadmeContentAndPreview treats missing files as
                                        // empty content.
                                        contentFilePath = response.SearchTextPath;
                                        previewFilePath = response.PreviewPath;
                                    }

                                    // The switch only chooses a log message; errCode itself leaves
                                    // the method unchanged. Codes without a case, such as 11554,
                                    // 11569 and 11557, leave errorMessage empty in the log line.
                                    switch (errCode)
                                    {
                                        case 0:     // SUCCESS
                                            // Only here is the returned XML produced, by
                                            // processing the tool's preview file with the same
                                            // request object that was sent to the tool.
                                            previewXml = new PreviewProcessor(previewFilePath, string.Empty).processPreview(
                                                readmePreviewReq);
                                            break;
                                        case 11553:     // FAILED TO COPY READMME TO LOCAL SERVER FOR SOME REASON
                                            // localReadmePath still holds the source location
                                            // here, because a failed copy leaves the out value
                                            // equal to the source.
                                            errorMessage = string.Format("Unable to copy remote readme [{0}] to local webserver", localReadmePath);
                                            break;
                                        case 11558:     // READMME TOO BIG THAT MACHINE CAN'T HANDLE
                                            errorMessage = "Readme file size is greater than 5 MB limit. Cannot generate preview";
                                            break;
                                        case 11551:     // READMME NOT FOUND
                                            errorMessage = string.Format("Readme not found (or insufficient privileges to read) in source repository[{0}]", localReadmePath);
                                            break;
                                        case 11556:     // INDEXING FAILED
                                            errorMessage = "Preview indexing failed";
                                            break;
                                        case 11564:     // TIMEOUT
                                            errorMessage = string.Format("Fetch readme timed out. Please try again later");
                                            break;
                                        case 11563:
                                            // The repository's client id shows which web server
                                            // holds the file, since only the server with a
                                            // matching id can read it.
                                            errorMessage = string.Format("Readme file is on a different webserver with client id: {0}",
                                                readmeRepository.clientId);
                                            break;
                                        case 11555:
                                            errorMessage = generalErrorMsg;
                                            break;
                                    }
                                }
                                else
                                {
                                    // A repository that carries an error gets the same code and
                                    // message as a missing one.
                                    errCode = 11565;
                                    errorMessage = "Readme repository empty or not found";
                                }
                            }
                            else
                            {
                                errCode = 11565;
                                errorMessage = "Readme repository empty or not found";
                            }
                        }
                        else
                        {
                            // An empty location is caught here as well as in
                            // GetReadmePreviewAndIndex, because this method is public and can be
                            // called on its own.
                            errCode = 11566;
                            errorMessage = "Readme location empty or not found";
                        }
                    }
                    else
                    {
                        errCode = 11567;
                        errorMessage = "Readme platform empty or not found";
                    }
                }
                else
                {
                    errCode = 11567;
                    errorMessage = "Readme platform empty or not found";
                }
            }
            catch (Exception e)
            {
                logger.logException("PackageReadmePreview::GeneratePreview", e);
                // Any unexpected exception becomes 11557 with the general message; previewXml
                // stays empty.
                errCode = 11557;
                errorMessage = generalErrorMsg;
            }
            finally
            {
                // Failures are logged here once, after the switch or catch has chosen the message.
                if (errCode != 0) logger.DebugLvl("PackageReadmePreview::GeneratePreview", 1, "ErrorCode:[{0}], ErrorMessage:[{1}]", errCode, errorMessage);

                // See if clean up of cache in needed.
                if (!string.IsNullOrEmpty(dbLocalReadmePath)
                    && !string.IsNullOrEmpty(localReadmePath)
                    && !string.Equals(dbLocalReadmePath, localReadmePath))
                {
                    // Reached only when a temporary copy was made. A failed delete is logged and
                    // swallowed, so cleanup never changes errCode or the returned preview.
                    try
                    {
                        // The same delete setting used in GetReadmePreviewAndIndex decides whether
                        // the copy is removed or kept.
                        if (dmConf.isDeleteFile())
                        {
                            CVFile.Delete(localReadmePath);
                            logger.DebugLvl("PackageReadmePreview::GeneratePreview", 3,
                                "Successfully cleaned up local copy of readme at [{0}]", localReadmePath);
                        }
                        else logger.DebugLvl("PackageReadmePreview::GeneratePreview", 2, "File cleanup/delete skipped for [" + localReadmePath + "] as per current setting.");
                    }
                    catch
                    {
                        // The log text names the cache pruning process as what removes a leftover
                        // copy.
                        logger.DebugLvl("PackageReadmePreview::GeneratePreview", 1,
                            "Failed to clean up local copy of readme from path [{0}] made for sake of preview generation. This will be pruned by PruneDM2Cache process.", localReadmePath);
                    }
                }
            }

            // Empty on every path except a zero code from the tool.
            return previewXml;
        }

        /// <summary>
        /// Method to update preview into package index.
        /// Also pushes content for readme if flag enabled
        /// </summary>
        public static bool PushReadmeContentAndPreview(int pkgPlatformId, string previewFilePath, string contentFilePath)
        {
            // true only when the preview post comes back with no error message; the later content
            // push is logged but never changes this value.
            bool pushSuccess = false;
            string previewReqXml = string.Empty;
            string contentReqXml = string.Empty;
            string previewUpdateURL = string.Empty;
            string contentUpdateURL = string.Empty;

            try
            {
                // Both URLs carry commit=true so the new fields can be searched as soon as each
                // post returns.
                previewUpdateURL = string.Format("{0}/update?commit=true", previewEngineURL);
                contentUpdateURL = string.Format("{0}/update?commit=true", downloadCenterEngineURL);

                // A missing or empty path gives empty text instead of an exception, so a failed
                // generation simply skips the matching request.
                string previewXml = CVFile.Exists(previewFilePath) ? CVFile.ReadAllText(previewFilePath) : string.Empty;
                string contentXml = CVFile.Exists(contentFilePath) ? CVFile.ReadAllText(contentFilePath) : string.Empty;

                // Nothing is sent to the preview core without a preview, which also keeps
                // extractingat from being stamped for a failed run.
                if (!string.IsNullOrEmpty(previewXml))
                {
                    // Atomic update: the mapping id selects the doc and update="set" replaces each
                    // field. previewhtml is HTML-encoded so its markup travels as text inside the
                    // XML body, readmecontent goes inside CDATA, and extractingat is set to NOW so
                    // IsReadmeIndexed sees a fresh stamp. The content field is written to this
                    // core whatever the content-search setting is.
                    previewReqXml =
                    string.Format("<add><doc><field name=\"{0}\">{1}</field>" +
                      "<field name=\"{2}\" update=\"set\">{3}</field>" +
                      "<field name=\"{4}\" update=\"set\"><![CDATA[{5}]]></field>" +
                      "<field name=\"{6}\" update=\"set\">NOW</field></doc></add>",
                     "packageplatformmappingid", pkgPlatformId,
                     "previewhtml", HttpUtility.HtmlEncode(previewXml),
                     "readmecontent", contentXml,
                     "extractingat");

                    // Logs the target before sending so a hung request can be traced to its
                    // server.
                    logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 4, "Going to invoke readme preview update for PackagePlatformMapId=[{0}]. solr server=[{1}]",
                        pkgPlatformId, previewUpdateURL);

                    // The whole payload can be large, so it is logged only at level 10.
                    if (logger.IsLOG_10) logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 10,
                        "Request payload for readme preview update: [{0}]", previewReqXml);

                    // A separate try keeps a failed preview post from skipping the content push
                    // below.
                    try
                    {
                        string errorMessage = string.Empty;
                        // HttpUtil.Post signals failure through the ref message; an empty message
                        // counts as success regardless of the body.
                        string previewUpdateResp = HttpUtil.Post(previewUpdateURL, previewReqXml, "text/xml", ref errorMessage, true);
                        if (string.IsNullOrWhiteSpace(errorMessage))
                        {
                            pushSuccess = true;
                            // Verbose logging records the whole response; otherwise only the
                            // mapping id is noted.
                            if (logger.IsVerbose)
                            {
                                logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 5, "Readme preview update response:[{0}]",
                                    previewUpdateResp);
                            }
                            else
                            {
                                logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 4, "Readme preview updated for PackagePlatformMapId=[{0}]",
                                    pkgPlatformId);
                            }
                        }
                        else
                        {
                            // The error text is only logged, and pushSuccess stays false.
                            GlobalInitializer.getLogger().DebugLvl("PackageReadmePreview::PushPreviewIndex", 1, errorMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here is logged with the URL and id, and pushSuccess stays
                        // false.
                        logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1,
                            "Readme preview update received null response or unkown error from solr server:[{0}]. PackagePlatformMapId=[{1}] Error Message=[{2}]",
                            previewUpdateURL, pkgPlatformId, ex.Message);
                    }
                }
                else // can't update preview if generation itself failed
                {
                    // Empty preview text means generation produced nothing usable, so the preview
                    // core keeps its old doc and old extractingat.
                    logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1,
                                        "Empty readme preview generated by extractor service. PackagePlatformMapId=[{0}]", pkgPlatformId);
                }

                // The setting is read from the global parameter on each call, so a change applies
                // to the next push without a restart.
                if (IsReadmeContentSearchable())
                {
                    if (!string.IsNullOrEmpty(contentXml))
                    {
                        // Updates only readmecontent in the main download-center core, which lets
                        // package search match readme text.
                        contentReqXml =
                                string.Format("<add><doc><field name=\"{0}\">{1}</field>" +
                                  "<field name=\"{2}\" update=\"set\"><![CDATA[{3}]]></field></doc></add>",
                                 "packageplatformmappingid", pkgPlatformId,
                                 "readmecontent", contentXml);

                        logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 4, "Going to do readme content update for PackagePlatformMapId=[{0}]. solr server=[{1}]",
                            pkgPlatformId, contentUpdateURL);

                        if (logger.IsLOG_10) logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 10,
                            "Request payload for content update: [{0}]", contentReqXml);

                        // The content post has its own try, so its failure is only logged and
                        // never reaches the outer catch.
                        try
                        {
                            string errorMessage = string.Empty;
                            string contentUpdateResp = HttpUtil.Post(contentUpdateURL, contentReqXml, "text/xml", ref errorMessage, true);
                            // The response body is not used; only an error message is logged.
                            if (!string.IsNullOrWhiteSpace(errorMessage))
                            {
                                GlobalInitializer.getLogger().DebugLvl("PackageReadmePreview::PushPreviewIndex", 1, errorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1,
                            "Readme preview update received null response or unkown error from solr server:[{0}]. PackagePlatformMapId=[{1}]. Errror Message=[{2}]",
                            previewUpdateURL, pkgPlatformId, ex.Message);
                        }
                    }
                    else
                    {
                        // Content search is on but the tool gave no text, so the main core keeps
                        // its previous readme content.
                        logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1, "Got empty readme content from extractor service for PackagePlatformMapId = [{0}]", pkgPlatformId);
                    }
                }
                else
                    logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 4, "Readme content generation skipped as per setting.");
            }
            catch (Exception e)
            {
                // The outer catch logs both payloads and URLs for diagnosis; pushSuccess keeps
                // whatever value it had reached before the exception.
                logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1,
                    "Update index with preview/content failed for PackagePlatformMappingID:[{0}]", pkgPlatformId);
                logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1, "Readme PreviewXML:[{0}]. Preview Update URL: [{1}]", previewReqXml, previewUpdateURL);
                logger.DebugLvl("PackageReadmePreview::PushPreviewIndex", 1, "Readme ContentXML:[{0}]. Content update URL: [{1}]", contentReqXml, contentUpdateURL);
                logger.logException("PackageReadmePreview::PushPreviewIndex", e);
            }

            // Reflects only the preview core update.
            return pushSuccess;
        }

        /// <summary>
        /// Method to delete files genereated with preview and for content searching.
        /// </summary>
        public static void DeleteReadmeContentAndPreviewFiles(string previewFilePath, string contentFilePath)
        {
            // File.Exists returns false for null, empty or invalid paths without throwing, so the
            // method can be called with the empty paths a failed generation leaves behind.
            if (File.Exists(previewFilePath))
            {
                File.Delete(previewFilePath);
            }

            if (File.Exists(contentFilePath))
            {
                File.Delete(contentFilePath);
            }
        }
        #endregion

        #region Internal helper methods

        /// <summary>
        /// Asks the preview core whether a doc exists for this mapping id, optionally with
        /// extractingat at or after the given time. The caller passes the package publish time.
        /// Errors, empty replies and exceptions all give false, which makes the caller regenerate.
        /// Example: id 42 and a reply of "42\n" trims to "42" and matches; a reply listing two ids
        /// does not.
        /// </summary>
        internal static bool IsReadmeIndexed(int id, DateTime lastReadmeUpdateTime)
        {
            bool previewAvailable = false;

            // A single-id clause on packageplatformmappingid; OR has no effect with one value.
            var platformMapIdQuery = queryLayer.BuildQuery("packageplatformmappingid", id.ToString(), QueryOperator.OR);
            List<string> compositeQuery = null;

            // default(DateTime) equals DateTime.MinValue, so a missing publish time skips the
            // range clause and any doc with the id counts.
            if (lastReadmeUpdateTime != default(DateTime))
            {
                compositeQuery = new List<string>() { platformMapIdQuery };
                // Format "s" gives yyyy-MM-ddTHH:mm:ss with no zone conversion, and "Z" is
                // appended to make the UTC form the range query expects; the query layer sets the
                // bounds on extractingat.
                compositeQuery.Add(queryLayer.BuildRangeQuery("extractingat", lastReadmeUpdateTime.ToString("s") + "Z"));
            }

            // Both clauses are ANDed when a time was given, otherwise the plain id clause is used.
            string query = (compositeQuery != null) ? queryLayer.BuildQuery(compositeQuery, QueryOperator.AND): platformMapIdQuery;

            // Only the id field is requested, as CSV without a header, so a single match comes
            // back as just the id and a newline.
            string requestURL = string.Format("{0}/select?q={1}&fl={2}&wt=csv&csv.header=false", 
                previewEngineURL, query, "packageplatformmappingid");
            string errMessage = string.Empty;
            try
            {
                string response = HttpUtil.Get(requestURL, ref errMessage, true);
                // A transport error message leaves previewAvailable false.
                if (!string.IsNullOrEmpty(errMessage))
                {
                    logger.DebugLvl("PackageReadmePreview::IsReadmeIndexed", 1,
                        "Received an error response from solr server for url:[{0}] error:[{1}]", requestURL, errMessage);
                }
                else if (string.IsNullOrEmpty(response))
                {
                    logger.DebugLvl("PackageReadmePreview::IsReadmeIndexed", 1, "Received null response from solr server for url:[{0}]", requestURL);
                }
                else
                {
                    // Trim removes only leading and trailing newlines, so exactly one matching doc
                    // is needed for the strings to be equal.
                    if (string.Equals(id.ToString(), response.Trim('\n')))
                    {
                        previewAvailable = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and counted as not indexed, which sends the caller to
                // regeneration.
                logger.DebugLvl("PackageReadmePreview::IsReadmeIndexed", 1, 
                    "Received exception from solr server for url:[{0}] exception", requestURL, ex.Message);
            }
            // Found is logged at level 3 and not found at level 1, so misses show up in normal
            // logs.
            logger.DebugLvl("PackageReadmePreview::IsReadmeIndexed", previewAvailable ? 3 : 1
                , "Preview check URL:[{0}], preview avaliable?:[{1}]", requestURL, previewAvailable);
            return previewAvailable;
        }

        /// <summary>
        /// Reads the stored previewhtml for one mapping id from the preview core's XML select
        /// response. It returns the first doc's field text; a missing result node, a missing field
        /// or an exception gives 11561 and an empty string. A null document returns empty text with
        /// errCode 0, so the caller sees success with no preview.
        /// </summary>
        private static string GetIndexedReadmePreview(int id, out int errCode)
        {
            // q=packageplatformmappingid:id and fl=previewhtml; no wt is given, and the reply is
            // parsed as XML below.
            string requestURL = string.Format("{0}/select?q={1}:{2}&fl={3}", previewEngineURL, "packageplatformmappingid", id,
                "previewhtml");
            string previewContents = string.Empty;
            string errorMessage = string.Empty;
            errCode = 0;

            try
            {
                logger.DebugLvl("PackageReadmePreview::GetIndexedReadmePreview", 3, "Fetching indexed preview from URL: [{0}]", requestURL);
                // The only call in this file that passes timeoutMS.
                XmlDocument responseXml = CVHttpUtility.GetXmlDocumentFromGet(requestURL, string.Empty, timeoutMS);
                if (responseXml != null && responseXml.ChildNodes != null)
                {
                    // Path from the document node to the main result element of the select
                    // response; numFound is an attribute of that element.
                    string resultsXPath = "response/result[@name='response']";
                    string docCountXPath = "numFound";
                    string docsXPath = string.Format("doc/str[@name='{0}']", "previewhtml");
                    XmlNode resultsNode = responseXml.SelectSingleNode(resultsXPath);
                    string docCountValue = string.Empty;
                    int docCount = 0;
                    // numFound must be present and parse as an integer, but its value is not used
                    // further; a missing attribute throws on .Value and ends in the catch with
                    // 11561.
                    if (resultsNode != null && !string.IsNullOrEmpty((docCountValue = resultsNode.Attributes[docCountXPath].Value)) &&
                        int.TryParse(docCountValue, out docCount))
                    {
                        // SelectSingleNode takes the first doc only, so with duplicate ids the
                        // first returned doc's preview is used.
                        XmlNode docsNode = resultsNode.SelectSingleNode(docsXPath);
                        if (docsNode != null)
                        {
                            // InnerText undoes the XML escaping of the reply, giving back the
                            // stored preview text.
                            previewContents = docsNode.InnerText;
                        }
                        else
                        {
                            errCode = 11561;
                            errorMessage = "Readme not found in index. Please try again later";
                            logger.DebugLvl("PackageReadmePreview::GetIndexedReadmePreview", 1,
                                "Preview html not found in index for PackagePlatformMappingID:[{0}], xpath:[{1}]", id, string.Format("{0}/{1}", resultsXPath, docsXPath));
                        }
                    }
                    else
                    {
                        errCode = 11561;
                        errorMessage = "Readme not found in index. Please try again later";
                        logger.DebugLvl("PackageReadmePreview::GetIndexedReadmePreview", 1,
                                "Result node not found for PackagePlatformMappingID:[{0}], xpath:[{1}]", id, resultsXPath);
                    }
                }
                else
                {
                    // The null-reply branch only logs; errCode stays 0.
                    logger.DebugLvl("PackageReadmePreview::GetIndexedReadmePreview", 1, "Received null response from solr server for url:[{0}]", requestURL);
                }
            }
            catch (Exception e)
            {
                logger.logException("PackageReadmePreview::GetIndexedReadmePreview", e);
                errCode = 11561;
                errorMessage = "Readme not found in index. Please try again later";
            }
            finally
            {
                // Logged once, with the mapping id, for any failing branch.
                if (errCode > 0) logger.DebugLvl("PackageReadmePreview::GetIndexedReadmePreview", 1, "ErrorCode:[{0}], ErrorMessage:[{1}] for PackagePlatformMappingID:[{2}]", errCode, errorMessage, id);
            }

            return previewContents;
        }

        /// <summary>
        /// Reads the UTC last write time, and an MD5 checksum when getCheckSum is set, of either
        /// the readme or the package file of a platform row. It returns null on success or an Error
        /// with a code: 10032 for a bad repository, 11550 or 11563 for local repositories, 10044
        /// for missing share credentials, 10646 for other server types, and 1003 for unexpected
        /// failures. lastWriteTimeUTC stays DateTime.MinValue on any failure.
        /// </summary>
        internal static Error TryGetItemMetaData(DCPlatform pkgPlatform, bool isRequestForReadme, out string checksumValue, out DateTime lastWriteTimeUTC, bool getCheckSum = false, bool isUpgrade = true)
        {
            Error err = null;
            checksumValue = string.Empty;
            lastWriteTimeUTC = DateTime.MinValue;
            string fullFilePath = string.Empty;
            int repoId = 0;

            try
            {
                // Upgrade calls log the checksum steps at level 2 and other calls at level 1.
                int logLevel = isUpgrade ? 2 : 1;
                // The null-conditional with ?? 0 makes a missing repository object fail exactly
                // like a repository id of 0.
                if (isRequestForReadme && (pkgPlatform.readmeRepository?.repositoryId ?? 0) == 0)
                {
                    err = new Error { errorCode = 10032, errLogMessage = "Readme repository is not valid." };
                    return err;
                }
                if (!isRequestForReadme && (pkgPlatform.pkgRepository?.repositoryId ?? 0) == 0)
                {
                    err = new Error { errorCode = 10032, errLogMessage = "Package repository is not valid." };
                    return err;
                }

                // Every field below comes from the readme repository or the package repository
                // depending on the flag, so one code path serves both files.
                int repoType = isRequestForReadme ? pkgPlatform.readmeRepository.serverType : pkgPlatform.pkgRepository.serverType;
                int repoClientId = isRequestForReadme ? pkgPlatform.readmeRepository.clientId : pkgPlatform.pkgRepository.clientId;
                fullFilePath = isRequestForReadme ? pkgPlatform.readMeLocation : pkgPlatform.location;
                repoId = isRequestForReadme ? pkgPlatform.readmeRepository.repositoryId : pkgPlatform.pkgRepository.repositoryId;

                // Only server types 1, 2 and 3 are handled; any other type, including the
                // content-store type that MakeReadMeCopyIfNeeded downloads over HTTP, gets 10646,
                // and the caller then relies on the index check alone.
                switch (repoType)
                {
                    // Client computer
                    case 1:
                        // Load repository info from DB if not parsed properly
                        if (repoClientId == 0)
                        {
                            // A client id of 0 on the row is reloaded from the repository table by
                            // id; a lookup that finds nothing leaves it 0, which fails the check
                            // below.
                            if (repoId > 0)
                            {
                                AppMsg.DCPackageRepository repo = new dbDCLookupEntity().getPackageRepository(repoId);
                                repoClientId = repo?.clientId ?? 0;
                            }
                            else
                            {
                                // Without a repository id there is nothing to reload, and the
                                // check below reports the failure path.
                                err = new Error { errorCode = 11550, errLogMessage = "Package repository not specified and hence this operation is being failed" };
                            }
                        }
                        // The file is read only on the web server whose client id matches;
                        // otherwise 11563, with "remote" when the owning client is known and
                        // "unknown" when its id is 0.
                        if ((err == null || err.errorCode == 0) && repoClientId > 0 && repoClientId == destinationClientID)
                        {
                            if (getCheckSum)
                            {
                                logger.DebugLvl("PackageReadmePreview::TryGetItemMetaData", logLevel, string.Format("Computing checksum for file [{0}] of web server repository # {1}", fullFilePath, repoId));
                                // The MD5 is computed only on request, since hashing reads the
                                // whole file.
                                checksumValue = CVFile.GetMD5Hash(fullFilePath);
                                logger.DebugLvl("PackageReadmePreview::TryGetItemMetaData", logLevel, string.Format("Finished computing checksum for file [{0}] of web server repository # {1}. Output: {2}", fullFilePath, repoId, checksumValue));
                            }
                            // Read for both readme and package files; GetReadmePreviewAndIndex
                            // compares it with the publish time.
                            lastWriteTimeUTC = CVFile.GetLastWriteTimeUtc(fullFilePath);
                        }
                        else
                        {
                            err = new Error { errorCode = 11563, errLogMessage = string.Format("Physical file present on {0} web server and hence this operation cannot be supported.", repoClientId > 0 ? "remote" : "unknown") };
                        }
                        break;

                    // UNC Path && CIFS Path
                  case 3:
                  case 2:
                        // Type 2 resolves its credential and path through the browse manager; type
                        // 3 uses the repository's stored values directly.
                        bool isCifs = (repoType == 2);
                        NetworkCredential networkCredential = null;
                        string networkPath = isRequestForReadme ? pkgPlatform.readmeRepository.networkPath : pkgPlatform.pkgRepository.networkPath;
                        string domainAndUserName = isRequestForReadme ? pkgPlatform.readmeRepository.domainAndUserName : pkgPlatform.pkgRepository.domainAndUserName;
                        string encodedPassword = isRequestForReadme ? pkgPlatform.readmeRepository.encodedPassword : pkgPlatform.pkgRepository.encodedPassword;
                        // The password is decrypted only when one is stored; an empty value stays
                        // empty and fails the check further down.
                        string decodedPassword = !string.IsNullOrEmpty(encodedPassword) ? dmConf.GetDecryptedPassword(encodedPassword) : string.Empty;

                        // For CIFS, resolve the server credential and path
                        if (isCifs)
                            networkCredential = BrowseManager.getServerCredential(repoId, ref networkPath);

                        // If any of path, password or user name is missing, all three are reloaded
                        // from the repository table, replacing a path that the CIFS lookup may
                        // have resolved.
                        if (string.IsNullOrEmpty(networkPath) || string.IsNullOrEmpty(encodedPassword) || string.IsNullOrEmpty(domainAndUserName))
                        { // incase of readme not wired with DB
                            DCPackageRepository readmeRepo = new dbDCLookupEntity().getPackageRepository(repoId);
                            networkPath = readmeRepo?.networkPath;
                            domainAndUserName = readmeRepo?.domainAndUserName;
                            encodedPassword = readmeRepo?.encodedPassword;
                            decodedPassword = !string.IsNullOrEmpty(encodedPassword) ? dmConf.GetDecryptedPassword(encodedPassword) : string.Empty;
                        }

                        // For non-upgrade calls the stored location is relative and joined to the
                        // share path; Path.Combine returns the second part unchanged when it is
                        // already rooted.
                        if (!isUpgrade)
                            fullFilePath = Path.Combine(networkPath, fullFilePath);

                        // A path and a decrypted password are required, but the user name may be
                        // empty here.
                        if (!string.IsNullOrEmpty(networkPath) && !string.IsNullOrEmpty(decodedPassword))
                        {
                            // This credential replaces the one returned by the browse manager for
                            // type 2.
                            networkCredential = new NetworkCredential(domainAndUserName, decodedPassword);
                            NetworkConnection networkConnection = null;

                            try
                            {
                                // A failed connection is only logged; the existence check below
                                // still runs, so a share that could not be opened usually ends as
                                // a file-not-found error.
                                try
                                {
                                    networkConnection = new NetworkConnection(networkPath, networkCredential);
                                }
                                catch (Exception connEx)
                                {
                                    logger.DebugLvl("PackageReadmePreview::TryGetItemMetaData", 2, connEx.Message);
                                }

                                if (CVFile.Exists(fullFilePath))
                                {
                                    if (getCheckSum)
                                    {
                                        logger.DebugLvl("PackageReadmePreview::TryGetItemMetaData", logLevel, string.Format("Computing checksum for file [{0}]. Repository id = {1}", fullFilePath, repoId));
                                        checksumValue = CVFile.GetMD5Hash(fullFilePath);
                                        logger.DebugLvl("PackageReadmePreview::TryGetItemMetaData", logLevel, string.Format("Finished computing checksum for file [{0}]. Repository id = {1}. Output: {2}", fullFilePath, repoId, checksumValue));
                                    }
                                    lastWriteTimeUTC = CVFile.GetLastWriteTimeUtc(fullFilePath);
                                }
                                else
                                {
                                    logger.Error("PackageReadmePreview::TryGetItemMetaData", string.Format("File not found: [{0}]. Repository id = {1}", fullFilePath, repoId));
                                    // A missing file gives the general 1003 code, with the path
                                    // and repository id kept in the message.
                                    err = UnexpectedError(string.Format("Unable to locate the physical file at location: [{0}]. Repository id = {1}", fullFilePath, repoId));
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error("PackageReadmePreview::TryGetItemMetaData", e.Message);
                               // An error while hashing or reading the time is also turned into
                               // 1003; the exception text goes only to the error log.
                               err = UnexpectedError(string.Format("Unable to read the meta-data of file at location: [{0}]. Repository id = {1}", fullFilePath, repoId));
                            }
                            finally
                            {
                                // Disposing closes the share connection whether or not the file
                                // was read.
                                if (networkConnection != null) networkConnection.Dispose();
                            }
                        }
                        else err = new Error { errorCode = 10044, errLogMessage = string.Format("Either network path or password not available for reading the meta-data of file [{0}]. Repository id = {1}", fullFilePath, repoId) };
                        break;

                    default:
                        // The message keeps the path and repository id so the unsupported type can
                        // be traced.
                        err = new Error { errorCode = 10646, errLogMessage = string.Format("Unsupported item for computing checksum / modified time of file at path: [{0}]. Repository id = {1}", fullFilePath, repoId) };
                        break;
                }
            }
            catch (Exception e1)
            {
                // Catches failures outside the share branch, such as a missing repository object
                // for the selected file.
                logger.Error("PackageReadmePreview::TryGetItemMetaData", e1.Message);
                err = UnexpectedError(string.Format("Unexpected error when trying to read meta-data of file at path: [{0}]. Repository id = {1}", fullFilePath, repoId));
            }

            return err;
        }

        /// <summary>
        /// Wraps a message in an Error with the fixed code 1003 used for unexpected failures here.
        /// </summary>
        private static Error UnexpectedError(string msg)
        {
            Error err = new Error();
            err.errorCode = 1003;
            err.errLogMessage = msg;
            return err;
        }

        /// <summary>
        /// Returns 0 with localReadmePath set to a readable local path: the source itself for a
        /// local readme, or a new GUID-named file in tempWorkDir for a download, a share copy or a
        /// forced copy. Failures return 11551, 11553, 11554, 11558, 11563 or 11569, and
        /// localReadmePath then stays the source path.
        /// </summary>
        private static int MakeReadMeCopyIfNeeded(string sourceReadmePath, DCPlatform readmePlatform, out string localReadmePath)
        {
            int readmeFetchErrorCode = 0;
            NetworkCredential credential = null;
            NetworkConnection networkConnection = null;
            // Defaulting the out value to the source lets a failure, or a local readme that needs
            // no copy, hand the original path back to the caller.
            localReadmePath = sourceReadmePath;
            // Server type 1 is a path on a web server; every higher type is reached through a
            // share or the content store.
            bool isNetworkPath = (readmePlatform.readmeRepository.serverType > 1);
            CheckCredentialResp resp = null;

            try
            {
                if (isNetworkPath)
                {
                    logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                        "Attempting to make local copy of readme for sake of preview generation tool. Source path: [{0}]", sourceReadmePath);

                    // This type is fetched over HTTP: a login gives a token, and the file at the
                    // content-store path is downloaded into the work folder.
                    if (readmePlatform.readmeRepository.serverType == 4)
                    {
                        resp = new PackageMgmt().DCLoginContentStore(readmePlatform.readmeRepository.repositoryId);
                        string path = readmePlatform.readMeLocation;
                        // Everything after the "webconsole\\" marker is kept as the content-store
                        // path to download. The marker's full length is skipped, so the path
                        // starts just past it. Without the marker the location is used as it is.
                        string marker = "webconsole\\\\";
                        int markerIndex = path.IndexOf(marker, StringComparison.Ordinal);
                        if (markerIndex >= 0) path = path.Substring(markerIndex + marker.Length);
                        logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                        "Readme Location {0}", path);
                        //push to cache location
                        string pathlocalPath = Path.Combine(tempWorkDir, Guid.NewGuid().ToString());
                        // The trimmed path is URL-encoded into the query string, and the
                        // repository's networkPath serves as the base URL.
                        string url = readmePlatform.readmeRepository.networkPath + "/api/contentstore/action/download?path=" + System.Web.HttpUtility.UrlEncode(path);

                        logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                        "Download URL {0}", url);
                        HttpWebRequest readmeReq = (HttpWebRequest)WebRequest.Create(url);
                        readmeReq.Method = "GET";
                        // 1,200,000 ms is 20 minutes for the whole download request.
                        readmeReq.Timeout = 1200000;
                        readmeReq.Headers.Add("Authtoken", resp.token);
                        // A non-success HTTP status makes GetResponse throw a WebException, which
                        // the catch turns into 11553 because this is a network type.
                        HttpWebResponse downloadResponse = (HttpWebResponse)readmeReq.GetResponse();
                        // No size check is made before the download; the 5 MB limit is applied to
                        // the saved copy later in InvokePreviewGenerationTool.
                        byte[] raw = new BinaryReader(downloadResponse.GetResponseStream()).ReadBytes((int)downloadResponse.ContentLength);
                        File.WriteAllBytes(pathlocalPath, raw);
                        // From here on the caller works with the downloaded copy, so
                        // GenerateReadmePreview's cleanup removes it.
                        localReadmePath = pathlocalPath;

                    }
                    else
                    {
                        // Share access uses the repository's stored user and decrypted password;
                        // the connection is disposed in finally.
                        credential = new NetworkCredential(readmePlatform.readmeRepository.domainAndUserName, dmConf.GetDecryptedPassword(readmePlatform.readmeRepository.encodedPassword));
                        networkConnection = new NetworkConnection(readmePlatform.readmeRepository.networkPath, credential);
                        // A missing share file gives 11551, and one over the size limit gives
                        // 11558 without being copied.
                        if (CVFile.Exists(sourceReadmePath))
                        {
                            if (CVFile.GetFileLength(sourceReadmePath) <= README_FILE_SIZE_LIMIT)
                            {
                                string copyPath = Path.Combine(tempWorkDir, Guid.NewGuid().ToString());
                                // The copy gets a GUID name with no extension, in the work folder.
                                CVFile.CopyFile(sourceReadmePath, copyPath);
                                localReadmePath = copyPath;
                                logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                                    "Successful copied network readme to local machine at path: [{0}].", copyPath);
                            }
                            else
                            {
                                readmeFetchErrorCode = 11558;
                            }
                        }
                        else
                        {
                            readmeFetchErrorCode = 11551;
                        }
                    }
                }
                else // Local path on webserver
                {
                    // A local readme can be read only on the web server whose client id matches
                    // the repository's.
                    if (destinationClientID != readmePlatform.readmeRepository.clientId)
                    {
                        readmeFetchErrorCode = 11563;
                    }
                    else
                    {
                        if (!CVFile.Exists(sourceReadmePath))
                        {
                            // A missing local file gives 11554, which has no case in
                            // GenerateReadmePreview's switch, so it is logged with an empty
                            // message.
                            readmeFetchErrorCode = 11554;
                        }
                        else if (CVFile.GetFileLength(sourceReadmePath) > README_FILE_SIZE_LIMIT)
                        {
                            readmeFetchErrorCode = 11558;
                        }
                        else
                        {
                            // When the setting is on, even a readable ASCII path is copied first;
                            // it defaults to false.
                            bool alwaysCopyForPreviewGen = dmSetting.GetSettingBoolValue("ALWAYS_COPY_README_FOR_PREVIEWGEN", false);
                            // A path with non-ASCII characters is copied to a GUID-named file,
                            // whose name is plain ASCII, before it is given to the tool.
                            bool hasNonAsciiChar = !StringUtil.IsASCII(sourceReadmePath);

                            if (alwaysCopyForPreviewGen || hasNonAsciiChar)
                            {
                                if (hasNonAsciiChar) logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                                    "File has non ASCII characters. Attempting to make copy for sake of preview generation tool. Source path: [{0}]", sourceReadmePath);
                                else if (alwaysCopyForPreviewGen) logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                                    "Found setting to force another copy of readme always for sake of preview generation");

                                string copyPath = Path.Combine(tempWorkDir, Guid.NewGuid().ToString());

                                // Here a failed copy returns false instead of throwing, and maps
                                // to 11569.
                                if (CVFile.CopyFile(sourceReadmePath, copyPath))
                                {
                                    localReadmePath = copyPath;
                                    logger.DebugLvl("PackageReadmePreview::MakeReadMeCopyIfNeeded", 3,
                                    "Successful copied readme at path [{0}] for sake of preview generation tool.", localReadmePath);
                                }
                                else
                                {
                                    readmeFetchErrorCode = 11569;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.logException("PackageReadmePreview::MakeReadMeCopyIfNeeded", e);
                // Exceptions map to 11553 in the network branches and to 11569 for local files.
                readmeFetchErrorCode = isNetworkPath ? 11553 : 11569;
            }
            finally
            {
                // The share connection exists only in the share branch; in the other branches it
                // is still null and nothing is disposed.
                if (networkConnection != null) networkConnection.Dispose();
            }

            return readmeFetchErrorCode;
        }

        /// <summary>
        /// Checks the file size, builds a PreviewRequest for the output folder and calls the
        /// preview extraction service. The mode depends on the content-search setting. It returns
        /// the service response, or an empty PreviewResponse if the call never happened, with
        /// errorCode 0, 11555 (tool reported failure), 11558 (too large) or 11557 (exception).
        /// </summary>
        private static PreviewResponse InvokePreviewGenerationTool(string localReadmePath, string outputDir, out string stdErr, out int errorCode, out PreviewRequest readmePreviewReq)
        {
            long localReadmeFileLength = 0;
            errorCode = 0;
            stdErr = string.Empty;
            readmePreviewReq = null;
            // Starts as an empty response so callers can read its paths even when the service is
            // never called.
            PreviewResponse toolOutput = new PreviewResponse();

            try
            {
                // The output folder is created before the size check, so an oversized file still
                // leaves an empty folder behind.
                if (!CVDirectory.Exists(outputDir)) CVDirectory.CreateDirectory(outputDir);

                // Opening the file both measures its length and proves it can be read; a missing
                // or locked file throws and ends as 11557.
                using (FileStream readmeFs = CVFile.Open(localReadmePath, FileMode.Open, FileAccess.Read))
                {
                    localReadmeFileLength = readmeFs.Length;
                }

                // Second size check, which also covers content-store downloads that were not
                // checked when saved.
                if (localReadmeFileLength <= README_FILE_SIZE_LIMIT)
                {
                    readmePreviewReq = new PreviewRequest();
                    readmePreviewReq.OutputDir = outputDir;
                    readmePreviewReq.RestoredItemPath = localReadmePath;
                    // With content search enabled the service is asked for searchable text as well
                    // as the preview; otherwise only the preview is extracted.
                    if (IsReadmeContentSearchable())
                        readmePreviewReq.ExtractionMode = CEOperationType.ceotExtractPreviewAndSearchText;
                    else
                        readmePreviewReq.ExtractionMode = CEOperationType.ceotExtractPreview;

                    // Invoke preview extraction service
                    toolOutput = SearchUtils.invokePreviewService(readmePreviewReq);
                    // On failure the response is still returned, and its paths are read by the
                    // caller.
                    if (!toolOutput.Success) errorCode = 11555;
                }
                else
                {
                    errorCode = 11558;
                }
            }
            catch (Exception ex)
            {
                logger.logException("PackageReadmePreview::InvokePreviewGenerationTool", ex);
                // readmePreviewReq may already be set when the exception comes from the service
                // call.
                errorCode = 11557;
            }

            return toolOutput;
        }

        enum SYSTEM_ERROR_CODES
        {
            SUCCESS = 0,
            TIMEOUT = 1460
        }

        /// <summary>
        /// The global parameter holds a disable flag: text that parses as true turns content search
        /// off, and anything else leaves it on. Example: "True" parses case-insensitively to true
        /// and returns false; "1", "yes", empty or a missing value fail to parse and return true.
        /// </summary>
        static bool IsReadmeContentSearchable()
        {
            dmGlobalParam globalParam = new dmGlobalParam();
            // Read from the database on every call, so callers see a change at once.
            object paramValue = globalParam.GetGlobalParam(Constants.DOWNLOAD_CENTER_PACKAGE_README_SEARCH_SETTING);

            bool disableReadmeContentGeneration = false;

            // Convert.ToString turns a null parameter into an empty string, and the failed parse
            // leaves the flag false.
            bool.TryParse(Convert.ToString(paramValue), out disableReadmeContentGeneration);

            logger.DebugLvl("PackageReadmePreview::IsReadmeContentGenerationEnabled", 4, "Global param disableReadmeContentGeneration has value [{0}]", paramValue);

            if (disableReadmeContentGeneration)
                return false;

            return true;
        }
        #endregion
    }
}
