/*
 * Builds a zip of redacted copies of the files cached for one download. For each result item given
 * to the constructor, Process finds the item's cached file from the download's result set and asks
 * a federated search for the review set's redaction fields. It turns those fields into a key
 * string and sends the file through the preview service, which returns the path of a redacted
 * copy. Files with no keys go in unchanged, and items with no cached path are left out. The
 * collected files are zipped into the export cache, the download record is pointed at the zip, and
 * the old file is deleted.
 */
using DM2ContentIndexingDataContract;
using com.pelvevel.biz.helper.xml;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using com.pelvevel.biz.com.pelvevel.biz.export.format.edrm11;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using com.pelvevel.biz.search;
using System.Diagnostics;
using System.IO.Compression;
using SevenZip;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class CvRedaction
    {
        /// <summary>
        /// Result items that Process walks; when its resultItem list is null, Process returns an
        /// empty string without touching any file.
        /// </summary>
        private GResultItems itemsMetadataToRedact;

        private int userID;

        /// <summary>
        /// Rewritten by each GetSensitiveEntities call that gets a parsed response, so after
        /// Process it holds what the last such lookup set.
        /// </summary>
        private bool redactionON;

        public bool RedactionON
        {
            get
            {
                return redactionON;
            }
            set
            {
                redactionON = value;
            }
        }


        public int UserID
        {
            get
            {
                return userID;
            }
            set
            {
                userID = value;
            }
        }
        DM2WebLib.EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        /// <summary>
        /// The items are kept by reference and only read when Process runs.
        /// </summary>
        public CvRedaction(int user, GResultItems items)
        {
            this.itemsMetadataToRedact = items;
            this.UserID = user;
        }

        /// <summary>
        /// Maps each trimmed result set id to its cached destination path, skipping rows where
        /// either value is blank. Any exception is logged, not thrown, so the caller gets the
        /// entries gathered so far. A duplicate id makes Add throw and ends the loop early.
        /// </summary>
        private Dictionary<string, string> GetDownloadResultSet(string downloadId)
        {
            Dictionary<string, string> resultItemIdVsDestinationPath = new Dictionary<string, string>();
            try
            {
                DataTable downloadResultSetTable = new dmDownload().GetDownloadResultSet(downloadId);
                if (downloadResultSetTable != null && downloadResultSetTable?.Rows != null && downloadResultSetTable?.Rows.Count > 0)
                {
                    foreach (DataRow row in downloadResultSetTable.Rows)
                    {
                        string cachedLocation = row[DMDownloadResultSet_Columns.DestinationPath.ToString()].ToString();
                        string resultItemId = row[DMDownloadResultSet_Columns.ResultSetID.ToString()].ToString();
                        if (!string.IsNullOrWhiteSpace(cachedLocation) && !string.IsNullOrWhiteSpace(resultItemId))
                        {
                            // The key is trimmed, but Process looks it up with ResultItemID as
                            // given, so an id with surrounding spaces is not found.
                            resultItemIdVsDestinationPath.Add(resultItemId.Trim(), cachedLocation);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.logException("CvRedaction::GetDownloadResultSet", ex);
            }
            return resultItemIdVsDestinationPath;
        }
        /// <summary>
        /// Creates the cache folder if needed and returns its path plus the upper-cased download id
        /// with ".zip"; for example, download "ab12" gives ".../EDiscoveryExportCache/AB12.zip".
        /// Failures are logged and rethrown.
        /// </summary>
        private string GetZipFilePath(string downloadId)
        {
            string zipFilePath = null;
            try
            {
                string ediscoveryCachedPath = Path.Combine(dmConf.getRestoreFolderPath(), "EDiscoveryExportCache");
                if (!CVDirectory.Exists(ediscoveryCachedPath))
                    CVDirectory.CreateDirectory(ediscoveryCachedPath);
                zipFilePath = Path.Combine(ediscoveryCachedPath, downloadId.ToUpper()+ ".zip");
                if (string.IsNullOrWhiteSpace(zipFilePath))
                {
                    throw new Exception("Destination zip file is empty!!");
                }
                logger.DebugLvl("CvRedaction::GetZipFilePath", 10, "Destination path [" + zipFilePath + "]");
            }
            catch (Exception ex)
            {
                logger.logException("CvRedaction::GetZipFilePath", ex);
                throw ex; 
            }
            return zipFilePath;
        }

        /// <summary>
        /// Returns a comma-separated list of resolved entity values followed by custom keywords, or
        /// null when there is nothing to redact; a failed lookup throws.
        /// </summary>
        private string GetSensitiveEntities(int taskId, string documentId,int datasourceId, int reviewSetId)
        {
             string preEntityKeys = null;
            try
            {
                DCubeSearch.BaseSearch dsearch = new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.Federated);
                // Backslashes are escaped before quotes so the backslashes added for quotes are
                // not doubled; a"b becomes contentid:"a\"b". For review set 7 the field list is
                // "RedactFor_7,RedactMode_7_b".
                DCubeSearchRequest dReq = new DCubeSearchRequest()
                {
                    searchParams = new List<NameValuePair>
                    {
                        new NameValuePair
                        {
                            key = "q",
                            value = "contentid:\"" + documentId.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
                        },
                        new NameValuePair
                        {
                            key = "fl",
                            value = "RedactFor_" + $"{reviewSetId}" + "," + "RedactMode_" + $"{reviewSetId}" + "_b"
                        },
                        new NameValuePair
                        {
                            key = "wt",
                            value = "json"
                        }
                    }
                };
                // Item1 and Item2 of this tuple select where the federated search runs for the
                // task.
                Tuple<int, string, int> taskBasedFederatedSearchInfo = new TaskManager(new UserEntity() { userId = UserID }, 0).
                        GetTaskFederatedSearch(taskId);
                string xmlResult = null;
                DM2ContentIndexingMsg.Error searchErr = dsearch.PerformSearch(UserID, taskBasedFederatedSearchInfo.Item1, taskBasedFederatedSearchInfo.Item2, null, dReq, ref xmlResult);
                // A nonzero error code does not throw: the method returns null keys and leaves
                // RedactionON unchanged.
                if (searchErr == null || searchErr.errorCode == 0)
                {
                    if (!string.IsNullOrWhiteSpace(xmlResult))
                    {
                        long resultCount = 0;
                        // Item1 becomes the redaction flag and Item2 is the JSON that is
                        // deserialized into RedactProp below.
                        var result = new EdiscoveryQueryBuilder().ParseResponse(xmlResult, out resultCount, reviewSetId);
                        if (result != null)
                        {
                            if (!string.IsNullOrWhiteSpace(result.Item2))
                            {
                                RedactionON = result.Item1;
                                var redactObj = JsonConvert.DeserializeObject<RedactProp>(result.Item2);
                                if (redactObj != null)
                                {
                                    //Get the sensitive entities
                                    List<string> sensitiveEntities = new OnlinePreviewRequestProcessor().ObtainSensitiveEntities(datasourceId, documentId, UserID, redactObj.entityKeys);
                                    // Entity values come first and custom keys follow after one
                                    // comma: entities ["A","B"] with custom keys "x,y" give
                                    // "A,B,x,y", and no entities give just "x,y".
                                    if (sensitiveEntities != null && sensitiveEntities.Count > 0)
                                        preEntityKeys = string.Join(",", sensitiveEntities);

                                    if (!string.IsNullOrWhiteSpace(redactObj.customKeys))
                                    {
                                        if (!string.IsNullOrWhiteSpace(preEntityKeys))
                                            preEntityKeys += ",";
                                        //Append the custom keys
                                        preEntityKeys += redactObj.customKeys;
                                    }
                                }

                            }
                            else
                            {
                                RedactionON = false;
                            }
                        }
                        else
                        {
                            RedactionON = false;
                        }

                    }

                }
            }
            catch(Exception ex)
            {
                logger.logException("CvRedaction::GetSensitiveEntities", ex);
                // Rethrown as is; Process's per-item handler passes it on, so one failed lookup
                // aborts the whole download.
                throw;
            }
            return preEntityKeys;
        }

        /// <summary>
        /// Returns the zip path, or an empty string when there are no items; throws on bad
        /// arguments or any item failure. The path is returned even when zipping did not happen,
        /// and any earlier zip at that path has already been deleted.
        /// </summary>
        public string Process(int taskId, string downloadId, int reviewSetId)
        {
            string zipFilePath = null;
            try
            {
                if( string.IsNullOrWhiteSpace(downloadId) || taskId <=0 || reviewSetId <=0)
                {
                    throw new Exception($"CvRedaction::Process Invalid argument passed downloadId:{downloadId} , taskId:{taskId} , reviewSetId:{reviewSetId}");
                }

                if (itemsMetadataToRedact?.resultItem == null)
                {
                    logger.DebugLvl("CvRedaction::Process", 1, $"Nothing to process:  downloadId [{downloadId}], taskId {taskId}");
                    return string.Empty;
                }

                Dictionary<string, string> resultItemIdVsDestinationPath = GetDownloadResultSet(downloadId);
                List<string> filesPathToCompress = new List<string>();
                foreach (var resultItem in itemsMetadataToRedact?.resultItem)
                {
                    string resultFilePath = null;
                    try
                    {  
                        resultFilePath = null;
                        // The lookup runs before the cached path is checked, so even items that
                        // will be skipped can abort the run.
                        string sensitiveEntities = GetSensitiveEntities(taskId, resultItem.documentId, resultItem.dataSourceId, reviewSetId);
                        // A missing id leaves resultFilePath null, so the item is left out of the
                        // zip without an error.
                        resultItemIdVsDestinationPath.TryGetValue(resultItem.ResultItemID, out resultFilePath);
                        if (!string.IsNullOrWhiteSpace(resultFilePath))
                        {//get redact entities
                            // With no keys the cached original is zipped unchanged.
                            if (!string.IsNullOrWhiteSpace(sensitiveEntities))
                            {
                                PreviewRequest pReq = new PreviewRequest()
                                {
                                    documentId = resultItem.documentId,
                                    RestoredItemPath = resultFilePath,
                                    OnDemandProcessAttachments = true,
                                    IsRedactionEnabled = true,
                                    ExtractionMode = DM2ContentIndexingMsg.CEOperationType.kEDiscoveryRedactPreview,
                                    KeysToReact = sensitiveEntities
                                };
                                logger.DebugLvl("CvRedaction::Process", 10, "Redacting file [" + resultFilePath + "] documentId[" + resultItem.documentId + "]."); 
                                PreviewResponse pRes  = SearchUtils.invokePreviewServiceViaDoAnalysis(pReq);
                                if (pRes.Success)
                                {
                                   // The redacted file's path is the first value of the
                                   // RedactFilePath custom property; if that property is absent
                                   // the item fails.
                                   NameValueMap outMap = pRes?.CustomProperties?.nameValues?.Find(x => x.name == RedactionConstants.REDACTFILEPATH);
                                   if (outMap?.values!= null)
                                   {
                                        resultFilePath = outMap.values[0];
                                   }
                                   else
                                   {
                                        logger.DebugLvl("CvRedaction::Process", 1, "Missing RedactFilePath in response");
                                        throw new Exception("Missing RedactFilePath in response.");
                                   }
                                }
                                else
                                {
                                    logger.DebugLvl("CvRedaction::Process", 1, "Failed redaction for file [" + resultFilePath + "]");
                                    throw new Exception("Failed redaction for file [" + resultFilePath + "]");
                                }
                            }
                            // Holds either the redacted copy's path or, when there were no keys,
                            // the original cached path.
                            filesPathToCompress.Add(resultFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops the loop before any zip is made, so no partial zip is
                        // written.
                        logger.DebugLvl("CvRedaction::Process", 1, "Failed redaction for file [" + resultFilePath + "]. Exception " + ex.Message.ToString());
                        throw ex;
                    }
                }

                bool isZiped = false;
                // The zip is deleted first so a zip left by an earlier run cannot be mistaken for
                // this run's output.
                zipFilePath = GetZipFilePath(downloadId);
                //delete the existing zip if any
                if (CVFile.Exists(zipFilePath))
                    CVFile.TryDelete(zipFilePath);
                Stopwatch sw = new Stopwatch();
                // With no files to compress isZiped stays false, and only a failure is logged.
                if (filesPathToCompress.Count > 0)
                {
                    sw.Start();
                    isZiped = DM2WebLib.Utils.DotNetZip.Create(filesPathToCompress.ToArray(), zipFilePath, CompressionLevel.Fastest, true);
                    sw.Stop();
                }
                if (isZiped)
                {
                    // Runs only after a successful zip, so the download record never points at a
                    // zip that was not created.
                    DeletedAndUpdateNewPath(downloadId, zipFilePath);
                    logger.DebugLvl("CvRedaction::Process", 10, $"Successfully compressedredacts files to zipfile [{zipFilePath}] Time Take [{sw.ElapsedMilliseconds}]");
                }
                else
                {
                    logger.DebugLvl("CvRedaction::Process", 1, "Failed to compress the redacts files to zipfile [" + zipFilePath + "]");
                }
            }
            catch (Exception ex)
            {
                logger.DebugLvl("CvRedaction::Process", 1, "Failed redaction for downloadId [" + downloadId + "]. Exception " + ex.Message.ToString());
                throw ex; 
            }
            return zipFilePath;
        }

        /// <summary>
        /// Reads the download's current destination path from the first matching row and deletes
        /// that file unless it is the new path. It stores the new path only if that file exists.
        /// Blank arguments return at once, and errors are logged but not rethrown, so Process still
        /// returns its path.
        /// </summary>
        private void DeletedAndUpdateNewPath(string downloadId, string newPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(downloadId) || string.IsNullOrWhiteSpace(newPath))
                {
                    return;
                }
                dmDownload downloadObj = new dmDownload();
                //Get the old path
                DataTable downloadInfoTable = downloadObj.Select("", downloadId, "", EDMAttribute.NA);
                if (downloadInfoTable != null && downloadInfoTable.Rows.Count > 0)
                {
                    //old path
                    string oldFilePath = downloadInfoTable.Rows[0][DM2WebDB.dmDownload.Columns.DestinationPath.ToString()].ToString();
                    // The case-insensitive check keeps a rerun whose record already names this zip
                    // from deleting the zip it just made.
                    if (CVFile.Exists(oldFilePath) && !string.Equals(oldFilePath, newPath, StringComparison.OrdinalIgnoreCase))
                        CVFile.TryDelete(oldFilePath);
                    if (CVFile.Exists(newPath))
                    {
                        if (downloadObj.UpdateDownloadDestinationPath(downloadId, newPath))
                        {
                            logger.DebugLvl("CvRedaction::DeletedAndUpdateNewPath", 10, "New path updated in db [" + newPath + "]");
                        }
                    }
                    else
                    {
                        logger.DebugLvl("CvRedaction::DeletedAndUpdateNewPath", 10, "Zip path doesnt exists[" + newPath + "]");
                    }
                }
            }
            catch(Exception ex)
            {
                logger.logException("CvRedaction::DeletedAndUpdateNewPath", ex);
            }

        }
    } 
}
