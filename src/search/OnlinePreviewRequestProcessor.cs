/*
 * Builds an HTML preview for one datasource document, optionally redacted and masked, and reports
 * failures through an HTTP status and message instead of throwing. processOnlinePreviewRequest
 * validates the request and clears earlier previews from the document's cache folder. It then
 * copies the source file there, opening UNC connections when the datasource needs them, and calls
 * the preview service, first through a redaction pass when redaction keys are found. Sensitive
 * entities come from a search on the document's datasource and serve both as redaction keys and as
 * strings to mask in the returned preview. The connection helpers open NetworkConnection objects
 * for UNC datasource directories, and these are disposed once the path check and copy finish.
 */
using AppMsg;
using com.pelvevel.biz.helper;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.UnManagedWrappers;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using static com.pelvevel.biz.search.ParsedQueryHelper;
using static DM2WebLib.Constants;
using pelvevel.utils;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Holds no per-request state in fields: each call works from its arguments and locals, plus
    /// the cache path set in the constructor and the logger.
    /// </summary>
    public class OnlinePreviewRequestProcessor
    {
        /// <summary>
        /// Separator used to join redaction keys into one string and to split the datasource
        /// directory list in IsPathInDatasource.
        /// </summary>
        private const char COMMA = ',';
        private string PreviewParentPath = string.Empty;
        public class RedactionConstants
        {
            public const string REDACTIONKEYWORDSNOTFOUND = "RedactionKeywordsNotFound";
            /// <summary>
            /// Name of the custom property read from a redaction response to find the redacted
            /// output file.
            /// </summary>
            public const string REDACTFILEPATH = "RedactFilePath";
        }
        private EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        public OnlinePreviewRequestProcessor()
        {
            // Backslash join onto the configured restore folder, so the result is a Windows-style
            // path.
            PreviewParentPath = dmConf.getRestoreFolderPath() + "\\OnlinePreviewCache";
        }

        /// <summary>
        /// Returns the preview result from PreviewProcessor, masked when isMasked is set, or
        /// PREVIEW_NOT_AVAILABLE on any failure. errorCode is OK only on success,
        /// PreconditionFailed for an invalid request, and NoContent when the copy or the preview
        /// service fails. It is ServiceUnavailable when any exception is thrown, including
        /// redaction and entity lookup failures. previewInputs is changed in place during
        /// redaction.
        /// </summary>
        public string processOnlinePreviewRequest(PreviewRequest previewInputs, bool isMasked, int userId, out HttpStatusCode errorCode, out string errorString, string TempFilePath = "")
        {
            var previewPath = string.Empty;
            var copiedFileFullPath = string.Empty;
            errorCode = HttpStatusCode.OK;
            errorString = string.Empty;
            try
            {
                if(!IsValidRequest(previewInputs))
                {
                    errorCode = HttpStatusCode.PreconditionFailed;
                    errorString = "Required information is missing. Please check request";
                }
                else
                {
                    // The same folder receives the copied source, the redacted PDF and the
                    // generated preview, so the cleanup below and the PDF lookup during redaction
                    // all work on it.
                    String destinationForWebRenderFormat = SearchUtils.ConstructPathToSavePreview(previewInputs.documentId, previewInputs.evaluateContentImagesMode());

                    //Find and delete all the existing html preview files. We don't want to suck up disk space and be inconsiderate for no reason    
                    var previewFilesCreatedEarlier = CVDirectory.GetFiles(destinationForWebRenderFormat, "*_preview.html");
                    if (previewFilesCreatedEarlier != null && previewFilesCreatedEarlier.Count > 0)
                    {
                        previewFilesCreatedEarlier.ForEach(t =>
                        {
                            if (CVFile.Exists(t))
                                CVFile.Delete(t);
                        });
                    }

                    //it's important to delete the existing redacted file before redaction processing happens. Otherwise, we will always return the already redacted file
                    var existingRedactedFilesCreatedEarlier = CVDirectory.GetFiles(destinationForWebRenderFormat, "*_REDACT.pdf");
                    if (existingRedactedFilesCreatedEarlier != null && existingRedactedFilesCreatedEarlier.Count > 0)
                    {
                        existingRedactedFilesCreatedEarlier.ForEach(t =>
                        {
                            if (CVFile.Exists(t))
                                CVFile.Delete(t);
                        });
                    }

                    // A copy failure leaves errorCode at NoContent with the message from
                    // CopyFileToCacheFolder, which skips every later step until the final error
                    // handling.
                    if (string.IsNullOrEmpty(TempFilePath))
                    {
                        if (!CopyFileToCacheFolder(previewInputs, destinationForWebRenderFormat, out copiedFileFullPath, out errorString))
                        {
                            errorCode = HttpStatusCode.NoContent;
                        }
                    }
                    else
                    {
                        // A caller-supplied file is used as is, with no datasource connection,
                        // path check or copy.
                        copiedFileFullPath = TempFilePath;
                    }

                    if (errorCode == HttpStatusCode.OK)
                    {
                        // Collects keys from the entity lookup and the caller's custom keys; its
                        // size decides whether redaction stays enabled.
                        var pertinentInfo = new List<string>();

                        if (previewInputs.IsRedactionEnabled)
                        {
                            if (previewInputs?.EntityKeys != null && previewInputs?.EntityKeys.Count > 0)
                            {
                                // Example: EntityKeys ["entity_ssn","entity_email"] become
                                // "entity_ssn,entity_email", which ObtainSensitiveEntities sends
                                // as the field list so only those fields are returned for the
                                // document.
                                var queryStr = string.Join(COMMA.ToString(), previewInputs.EntityKeys);
                                logger.DebugLvl("OnlinePreviewRequestProcessor::processPreviewMessageHelper", 10, "Redaction enabled Entity keys [" + queryStr + "]");
                                List<string> sensitiveInfo = ObtainSensitiveEntities(previewInputs.DatasourceId, previewInputs.documentId, userId, queryStr);
                                if (sensitiveInfo != null && sensitiveInfo.Count > 0)
                                    pertinentInfo.AddRange(sensitiveInfo);
                            }

                            if (previewInputs?.CustomRedactKeys != null)
                            {
                                pertinentInfo.AddRange(previewInputs?.CustomRedactKeys);
                                logger.DebugLvl("OnlinePreviewRequestProcessor::processPreviewMessageHelper", 10, "Redaction enabled custom keys [" + String.Join(",", previewInputs.CustomRedactKeys) + "]");
                            }

                            if (pertinentInfo.Count > 0)
                            {
                                // Values from ObtainSensitiveEntities are already URL-encoded, so
                                // commas inside them are encoded too, while custom keys are joined
                                // as given.
                                previewInputs.KeysToReact = string.Join(COMMA.ToString(), pertinentInfo);
                                previewInputs.ExtractionMode = CEOperationType.GENERATE_PREVIEW_AND_REDACT;
                                previewInputs.RestoredItemPath = copiedFileFullPath;
                                // Points the redacted output at the same cache folder as the copy
                                // and the preview.
                                previewInputs.OutputDir = destinationForWebRenderFormat;
                            }
                            else
                            {
                                // With no keys, redaction is turned off, so the redaction call and
                                // the image-preview flag below are both skipped and the plain copy
                                // is previewed.
                                previewInputs.IsRedactionEnabled = false;
                            }
                        }

                        if (previewInputs.IsRedactionEnabled)
                        {
                            // Earlier *_REDACT.pdf files were removed above, so they are not
                            // picked here; when no PDF exists, the copied file set above stays the
                            // redaction input.
                            List<string> pdfFilesPresentInCacheDir = CVDirectory.GetFiles(destinationForWebRenderFormat, "*.pdf");
                            if (pdfFilesPresentInCacheDir != null && pdfFilesPresentInCacheDir.Count > 0)
                            {
                                previewInputs.RestoredItemPath = pdfFilesPresentInCacheDir[0];
                                logger.DebugLvl("OnlinePreviewRequestProcessor::processPreviewMessageHelper", 2, "File path to be used for redaction [" + previewInputs.RestoredItemPath + "]");
                            }

                            // A failed response, or one without a RedactFilePath value, throws,
                            // and the outer catch turns that into ServiceUnavailable and
                            // PREVIEW_NOT_AVAILABLE.
                            PreviewResponse redactionResponse = SearchUtils.invokePreviewServiceViaDoAnalysis(previewInputs, 0);
                            if (redactionResponse.Success)
                            {
                                var dictionary = redactionResponse?.CustomProperties?.nameValues?.Find(x => x.name == RedactionConstants.REDACTFILEPATH);
                                if (dictionary?.values != null)
                                {
                                    // The redacted file replaces the copied file as the input to
                                    // the preview call below; only the first value is used.
                                    copiedFileFullPath = dictionary.values[0];
                                }
                                else
                                {
                                    logger.DebugLvl("OnlinePreviewRequestProcessor::processPreviewMessageHelper", 1, "Missing RedactFilePath in response");
                                    throw new Exception(String.Format("Failed to generate redacted preview for file [{0}]", copiedFileFullPath));
                                }
                            }
                            else
                            {
                                logger.DebugLvl("OnlinePreviewRequestProcessor::processPreviewMessageHelper", 1, "Failed redaction for file [" + copiedFileFullPath + "]");
                                throw new Exception(String.Format("Failed to generate redacted preview for file [{0}]", copiedFileFullPath));
                            }
                        }

                        List<CEOpTypeAttrMap> requestParamMap = new List<CEOpTypeAttrMap>();
                        // if we fallback to the existing rich text preview mode it's better to export image data
                        if (previewInputs.IsRedactionEnabled && !previewInputs.IsBrowserBasedPreview)
                        {
                            requestParamMap.Add(new CEOpTypeAttrMap { attrKey = "useImgPreviewForPDF", attrValue = "true" });
                        }
                        // A fresh request with only these four fields set, so the redaction
                        // settings on previewInputs are not passed to this second call.
                        PreviewRequest previewReq = new PreviewRequest
                        {
                            documentId = previewInputs.documentId,
                            OutputDir = destinationForWebRenderFormat,
                            RestoredItemPath = copiedFileFullPath,
                            requestParamMap = requestParamMap
                        };

                        PreviewResponse previewResponse = SearchUtils.invokePreviewService(previewReq);

                        string previewOutputPath = previewResponse.PreviewPath;

                        // Needs both the success flag and a non-empty path; if either is missing,
                        // the result is NoContent.
                        if (previewResponse.Success && !string.IsNullOrEmpty(previewOutputPath))
                        {
                            previewPath = new PreviewProcessor(previewOutputPath, previewReq.attachmentFileName).processPreview(previewReq);
                            // Runs after processPreview, so the output folder is complete when it
                            // is handed on for compression.
                            CompressPreview(previewOutputPath, previewReq);
                        }
                        else
                        {
                            errorCode = HttpStatusCode.NoContent;
                            errorString = String.Format("Failed to generate preview page for file [{0}]", previewInputs.itemPath);
                        }
                    }
                }

                // Reached for validation, copy and preview failures alike; the message is logged
                // and the returned preview is replaced.
                if (errorCode != HttpStatusCode.OK)
                {
                    logger.DebugLvl("OnlinePreviewRequestProcessor::processPreviewMessageHelper", 1, errorString);
                    previewPath = PREVIEW_NOT_AVAILABLE;
                }
                else if (isMasked)
                {
                    //later if we have other entity types then this processing needs to change
                    var sensitiveInfo = ObtainSensitiveEntities(previewInputs.DatasourceId, previewInputs.documentId, userId);
                    char MASK_CHARACTER = dmSetting.GetSettingCharValue("MASK_CHAR", 'X'); // Masking character value
                    int numLeft = dmSetting.GetSettingIntValue("MASK_CHAR_NUMBER", 4);     // Number of characters to left unmasked in a word
                    // Masking uses every field matched by the default entity pattern, not just the
                    // redaction keys, and a lookup failure throws into the catch below.
                    string processedResponse = processSensitiveInfo(previewPath, sensitiveInfo, MASK_CHARACTER, numLeft);
                    previewPath = processedResponse;
                }
            }
            catch (Exception e)
            {
                // Any exception thrown above, from redaction, entity lookup, masking or preview
                // processing, ends here and overwrites any earlier status and message.
                logger.logException("OnlinePreviewRequestProcessor::processPreviewMessageHelper", e);
                previewPath = PREVIEW_NOT_AVAILABLE;
                errorCode = HttpStatusCode.ServiceUnavailable;
                errorString = "Preview could not be generated. Please check if content extractor service is available.";
            }
            return previewPath;
        }

        /// <summary>
        /// Searches the datasource's index for the document's entity fields and returns every value
        /// found, URL-encoded, in document and field order. Any failure, including a missing
        /// datasource owner or a search error, is logged and rethrown as a generic exception, so
        /// callers never receive null. redactionEntites becomes the field list, and the default
        /// wildcard pattern is used when the caller gives none.
        /// </summary>
        public List<string> ObtainSensitiveEntities(int datasourceId, string documentId, int userId, 
            string redactionEntites = @"entity_*")
        {
            var sensitiveInfo = new List<string>();
            var method = "OnlinePreviewRequestProcessor:ObtainSensitiveEntities";
            
            try
            {
                // Backslashes and quotes are escaped before the id is wrapped in quotes, and then
                // the whole term is URI-escaped; for example, a"b becomes "a\"b" before escaping,
                // so the id stays a single quoted term.
                var escapedId = Uri.EscapeDataString("\"" + documentId.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                // Matches the id against either CVTurboGUID or contentid and asks for a JSON
                // response, which the parsing below expects.
                var queryStr = $"q=CVTurboGUID:{escapedId} OR contentid:{escapedId}&fl={Uri.EscapeDataString(redactionEntites ?? string.Empty)}&wt=json";
                var sea = new DatasourceHandler();
                string res = string.Empty;
                // The search runs as the datasource owner; zero or a negative id is taken as a
                // failed lookup.
                int ownerId = new dbDatasourceHandler().GetDataSourceOwnerInfo(datasourceId);
                if (ownerId <= 0)
                {
                    throw new Exception($"Failed to get entities information due to failure of getting datasource info, datasource id: [{datasourceId}]");
                }
                var err = sea.PerformSearch(ownerId, datasourceId, RequestType.select.ToString(), queryStr, null, ref res);

                // A null error object counts as success.
                if (err != null && err.errorCode != 0) // error occrered
                    throw new Exception("Failed to request sensitive information");
                else
                {
                    var jsonResp = JObject.Parse(res);
                    // Walks docs, then each document's properties, then each property's value, and
                    // converts each element of that value to a string, so array-valued fields
                    // supply the entries. Each value is URL-encoded before it is added.
                    jsonResp["response"]["docs"].Children().ToList().ForEach(t =>
                        t.Children().ToList().ForEach(element => element.Children().ToList().ForEach(values =>
                            values.Select(f => f.ToObject<string>()).ToList().ForEach(x =>
                                sensitiveInfo.Add(System.Web.HttpUtility.UrlEncode(x))))));
                }
            }
            catch (Exception ex)
            {
                logger.logException(method, ex);
                // The original exception is only logged; the one thrown carries a fixed message.
                throw new Exception("Failed to obtain sensitive entities");
            }
            return sensitiveInfo;
        }

        /// <summary>
        /// Replaces each entity string in resp with a masked copy that keeps about the last numLeft
        /// letters and digits, masks every other letter or digit with replaceChar, and leaves
        /// punctuation in place. Example with numLeft 4 and "1234-5678": i walks back from index 8
        /// and stops at index 3 after counting 7, 6, 5 and 4, then indices 0 to 3 are masked,
        /// giving "XXXX-5678". With numLeft 0, every letter and digit is masked; an empty string is
        /// left unchanged.
        /// </summary>
        private string processSensitiveInfo(string resp, List<string> sensitiveInfo,
            char replaceChar, int numLeft)
        {
            // Existing masked string should be used
            var replaceDic = new Dictionary<string, string>();
            sensitiveInfo.ForEach(t =>
            {
                char[] arrChars = t.ToCharArray();
                int alphanumCount = 0;

                int i = arrChars.Length - 1;
                while (i > 0 && alphanumCount < numLeft) 
                {
                    i--;
                    if (Char.IsLetterOrDigit(arrChars[i]))
                        alphanumCount++;
                }
                for (int j = 0; j <= i; j++) {
                    if (Char.IsLetterOrDigit(arrChars[j])) {
                        arrChars[j] = replaceChar;
                    }
                }

                // Duplicate entities keep their first masked form; later copies would compute the
                // same result anyway.
                if (!replaceDic.ContainsKey(t))
                    replaceDic.Add(t, new string(arrChars));
            });


            var sb = new StringBuilder(resp); 
            // Each Replace call masks every occurrence of that entry in the whole text, in list
            // order.
            sensitiveInfo.ForEach(t =>
            {
                sb.Replace(t, replaceDic[t]);
            });

            return sb.ToString();
        }


        /// <summary>
        /// A request needs a positive DatasourceId and a non-blank documentId and itemPath; a null
        /// request is reported as invalid rather than throwing.
        /// </summary>
        public bool IsValidRequest(PreviewRequest req)
        {
            bool bRetVal = true;
            if (req == null || req.DatasourceId <= 0 || string.IsNullOrWhiteSpace(req.documentId) || string.IsNullOrWhiteSpace(req.itemPath))
            {
                bRetVal = false;
            }
            return bRetVal;
        }
        /// <summary>
        /// Returns true only when the file was copied. On false, errorMessage explains why: a
        /// connection error, the path check, a missing file, a failed copy or an exception.
        /// Connections opened for UNC directories are closed after the copy attempt.
        /// </summary>
        private bool CopyFileToCacheFolder(PreviewRequest previewInputs, string desFolderPath, out string CopiedFileFullPath, out string errorMessage)
        {
            CopiedFileFullPath = string.Empty;
            bool bRetVal = false;
            errorMessage = string.Empty;
            try
            {
                bool isConnected = false;
                List<NetworkConnection> nw = MakeConnectionToFolder(previewInputs, out errorMessage, out isConnected);

                // Proceeds when at least one UNC connection was opened, or when no connection
                // failed, which covers datasources with only local directories.
                if ((nw != null && nw.Count > 0) || isConnected)
                {
                    // The path check runs before any file access, so a file outside the
                    // datasource's directories is neither checked for existence nor copied.
                    if (!IsPathInDatasource(previewInputs.DatasourceId, previewInputs.itemPath))
                    {
                        errorMessage = String.Format("File: [{0}] is not located in the datasource directories", previewInputs.itemPath);
                    }
                    else if (CVFile.Exists(previewInputs.itemPath))
                    {
                        // The copy keeps the source file name, so a later request for a file with
                        // the same name lands at the same path.
                        CopiedFileFullPath = Path.Combine(desFolderPath, Path.GetFileName(previewInputs.itemPath));
                        bRetVal = CVFile.CopyFile(previewInputs.itemPath, CopiedFileFullPath, true);
                        errorMessage = bRetVal ? String.Empty : String.Format("Copy operation failed. File: [{0}]", previewInputs.itemPath);
                    }
                    else
                    {
                        errorMessage = String.Format("File: [{0}] does not exist", previewInputs.itemPath);
                    }

                    // Connections are released only inside this branch; when none were made, the
                    // list is null or empty and nothing is disposed.
                    DisconnectFromDirectory(nw);
                }
            }
            catch (Exception ex)
            {
                logger.logException("OnlinePreviewRequestProcessor::CopyFileToCacheFolder", ex);
                errorMessage = ex.Message;
            }
            return bRetVal;
        }

        /// <summary>
        /// Accepts itemPath only when its full, normalized path starts with one of the datasource's
        /// comma-separated directories followed by a separator, compared without regard to case.
        /// Example: with directory C:\data, C:\data\a.txt passes. C:\data2\a.txt fails because the
        /// trailing separator stops sibling prefixes from matching. C:\data\..\other\a.txt fails
        /// because GetFullPath resolves the .. first.
        /// </summary>
        private bool IsPathInDatasource(int datasourceId, string itemPath)
        {
            string datasetLocations, unc, pass;
            new DatasourceHandler().GetDatasourceInfoFromDB(datasourceId, out datasetLocations, out unc, out pass);
            if (string.IsNullOrWhiteSpace(datasetLocations))
                return false;
            string fullPath = Path.GetFullPath(itemPath);
            foreach (var dir in datasetLocations.Split(COMMA))
            {
                if (string.IsNullOrWhiteSpace(dir))
                    continue;
                // Trailing slashes are trimmed before one separator is added, so "C:\data\" and
                // "C:\data" give the same base.
                string baseDir = Path.GetFullPath(dir.Trim()).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                if (fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a NetworkConnection for each UNC directory of the datasource, using the stored UNC
        /// user and decrypted password, and returns them for the caller to dispose. isConnected
        /// starts true and turns false on the first connection error other than native code 85,
        /// which also stops the loop and sets errorMessage. A blank directory list returns null
        /// with a message. Other exceptions are logged and returned through errorMessage, leaving
        /// isConnected as it was.
        /// </summary>
        private List<NetworkConnection> MakeConnectionToFolder(PreviewRequest previewInputs, out string errorMessage, out bool isConnected)
        {
            errorMessage = string.Empty;
            List<NetworkConnection> nw = null;
            string datasetLocations = string.Empty;
            string unc = string.Empty;
            string pass = string.Empty;
            isConnected = true;
            try
            {
                DatasourceHandler ds = new DatasourceHandler();
                ds.GetDatasourceInfoFromDB(previewInputs.DatasourceId, out datasetLocations, out unc, out pass);
                if (string.IsNullOrWhiteSpace(datasetLocations))
                {
                    errorMessage = string.Format("Datasource [{0}] 's directory is blank", previewInputs.DatasourceId);
                }
                else
                {
                    var dirs = datasetLocations.Split(',');
                    if (dirs.Length > 0)
                    {
                        nw = new List<NetworkConnection>();
                        // The loop stops after the first failed directory, so later directories
                        // are neither checked nor connected.
                        for (int i = 0; i < dirs.Length && isConnected; i++)
                        {
                            try
                            {
                                if (WebUtilities.CheckUncPath(dirs[i]))
                                {
                                    logger.DebugLvl("OnlinePreviewRequestProcessor::MakeConnectionToFolder", DM2WebLib.dmConstants.dmLOG_LEVEL_NORMAL, "Directory is UNC: [{0}]", dirs[i]);
                                    int len = pass.Length;
                                    // Trailing backslashes are removed from the share path, and
                                    // pass is decrypted with its length passed by reference.
                                    nw.Add(new NetworkConnection(dirs[i].TrimEnd('\\'), new NetworkCredential(unc, dmConf.DecryptInputString(pass, ref len))));
                                }
                                else
                                {
                                    logger.DebugLvl("OnlinePreviewRequestProcessor::MakeConnectionToFolder", DM2WebLib.dmConstants.dmLOG_LEVEL_NORMAL, "Directory is not UNC: [{0}]", dirs[i]);
                                }
                            }
                            catch (Win32Exception ex)
                            {
                                // Any other code makes isConnected false for good, since &= never
                                // sets it back to true.
                                isConnected &= ex.NativeErrorCode == 85; //keep silent if this error occurred because connection has been already made
                                if (!isConnected)
                                    errorMessage = UpdateConnectionError(ex, dirs[i], unc);
                            }
                            catch (Exception ex)
                            {
                                // Non-Win32 failures abort the whole loop; the outer catch logs
                                // them and reports the message through errorMessage.
                                throw new Exception(String.Format("Failed to make connection to this directory: [{0}], username: [{1}], error: [{2}]", dirs[i], unc, ex.Message));
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Failed to parse directory path: [{0}]", datasetLocations));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("OnlinePreviewRequestProcessor::MakeConnectionToFolder", ex);
                errorMessage = ex.Message;
            }

            return nw;
        }
        /// <summary>
        /// Disposes each connection, skipping null entries, then empties the list so the same list
        /// cannot dispose them twice.
        /// </summary>
        private void DisconnectFromDirectory(List<NetworkConnection> obj)
        {
            if (obj != null && obj.Count > 0)
            {
                obj.ForEach(t =>
                {
                    if (t != null)
                        t.Dispose();
                });
                obj.Clear();
            }
        }
        /// <summary>
        /// Maps a Win32 native error code to a message naming the directory and, for most codes,
        /// the UNC user; the password is never included. Codes without a case get the same
        /// network-unavailable text as 1222.
        /// </summary>
        private string UpdateConnectionError(Win32Exception ex, string dir, string username)
        {
            int err = ex.NativeErrorCode; //use NativeErrorCode to get valid error code
            string message = string.Empty;
            switch (err)
            {
                case 5: message = string.Format("Credential provided: username [{1}], password xxxx does not have access to the directory [{0}]", dir, username); break;
                case 67: message = string.Format("The directory [{0}] cannot be found", dir); break;
                case 1206: message = string.Format("Credential is in an incorrect format. Directory: [{0}], Unc Username: [{1}] ", dir, username); break;
                case 2202: message = string.Format("The specified user name is invalid. Directory: [{0}], Unc Username: [{1}]", dir, username); break;
                case 86: message = string.Format("The specified password is invalid. Directory: [{0}], Unc Username: [{1}] ", dir, username); break;
                case 1326: message = string.Format("Accessing directory failure because of an unknown user name or a bad password. Directory: [{0}], Unc Username: [{1}] ", dir, username); break;
                case 1222: message = string.Format("The network is unavailable. Directory: [{0}], Unc Username: [{1}] ", dir, username); break;
                default: message = string.Format("The network is unavailable. Directory: [{0}], Unc Username: [{1}] ", dir, username); break;
            }
            return message;
        }

        /// <summary>
        /// Hands the preview's parent directory and the document id to
        /// SearchUtils.AddFolderToCompress only when the request marks compression as supported;
        /// otherwise it does nothing.
        /// </summary>
        private void CompressPreview(string previewPath, PreviewRequest previewReq)
        {

            if (previewReq.IsCompressPreviewSupported)
            {
                string parentDir = CVFile.GetParentDirectory(previewPath);
                logger.DebugLvl("function", 2, "Adding folder {0} to compress into zip file {1} ", parentDir, previewReq.documentId);
                SearchUtils.AddFolderToCompress(parentDir, previewReq.documentId);
            }
        }

    }


}
