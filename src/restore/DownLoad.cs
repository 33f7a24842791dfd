/*
 * Queues search-result items for restore or download, then tracks, polls and reads back the files
 * a download produces. The first addDownLoadItems overload adds metadata to the items and hands
 * them to the second overload. That overload checks access, filters the items by restore type and
 * passes the ones it keeps to Restore.addRestoreItems. Errors gathered through AddErrorInfo live
 * in the instance's errInfoList and reach the caller only through FinishResponse, so one instance
 * carries errors and the skipped count over from earlier calls. PollUntilCompleteToNewFileName
 * calls GetAndUpdateDownloadStatus repeatedly, which reads the download row and falls back to job
 * status or a running-process check, and then looks up the produced file with GetDownLoadFilePath.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data;
using com.pelvevel.biz.legacy;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2RcmIntLib;
using DM2Persistence.EntityDB;
using DM2Persistence.DbConnectionOperator;
using com.pelvevel.biz.errorHandling;
using com.pelvevel.biz.container.type;
using DM2Persistence.DbObjType;
using DM2WebDB;
using System.IO;
using System.Management;
using com.pelvevel.biz.jobStatus;
using DM2ContentIndexingDataContract;
using CVGuiDataContract;
using com.pelvevel.biz.search;
using DM2Persistence.BizProcessObjsGen;
using com.pelvevel.biz.common;
using CVAppMgrCppSharp;

namespace com.pelvevel.biz.restore
{
	public class DownLoad
	{
		/// <summary>
		/// This field and totalNumberOfRestoredItems are copied from Restore after items are handed
		/// to it; otherwise they keep their previous values.
		/// </summary>
		public long totalItemsSubmitted;
		public long totalNumberOfRestoredItems;
		/// <summary>
		/// Grows by one for each item the type filter drops, then by Restore's own skipped count;
		/// it is never reset, so repeated calls on one instance add up.
		/// </summary>
		public long totalNumberOfSkippedItems;
		/// <summary>
		/// Passed on to Restore only when greater than zero.
		/// </summary>
		public int extSearchId;
		public UInt32 localeId;
		/// <summary>
		/// Filled by AddErrorInfo and never cleared; FinishResponse puts it into each response, so
		/// errors from an earlier call on the same instance appear again in later responses.
		/// </summary>
		List<CVGuiDataContract.ErrorInfo> errInfoList = new List<CVGuiDataContract.ErrorInfo>();
        /// <summary>
        /// Copied onto Restore.externaldownloadId before items are added.
        /// </summary>
        public string extdownloadId = string.Empty;

		/// <summary>
		/// Entry point for a plain request: it needs at least one result item, otherwise it answers
		/// with error 9509 and does nothing else. It may replace the item list with one carrying
		/// metadata, then calls the full overload with compliance off, forceAll off and job id 0.
		/// </summary>
		public CVGuiDataContract.AddRetrieveItemsResp addDownLoadItems(DM2ContentIndexingDataContract.DownLoadReq downLoadReq, DM2ContentIndexingDataContract.EventOperation eventOper, bool addToIndex)
		{

			string functionName = "DownLoad:addDownLoadItems(org)";
			CVGuiDataContract.AddRetrieveItemsResp addRtiResp = new CVGuiDataContract.AddRetrieveItemsResp();

			try
			{
				if (downLoadReq != null && downLoadReq.insertPoerRstReq != null 
					&& downLoadReq.insertPoerRstReq.listOfItems != null 
					&& downLoadReq.insertPoerRstReq.listOfItems.resultItem != null 
					&& downLoadReq.insertPoerRstReq.listOfItems.resultItem.Count > 0)
				{
                    // Restore types 8 and 9 skip the metadata lookup and the offset sync; their
                    // items go on as the caller sent them.
                    if (downLoadReq.restoreType != 8 
                        && downLoadReq.restoreType != 9)
                    {
						GlobalInitializer.getLogger().DebugLvl(functionName, 3,
														"Total items : [{0}], will retrieve the metadatainfo",
														downLoadReq.insertPoerRstReq.listOfItems.resultItem.Count);

						DM2ContentIndexingDataContract.GetResultItemsMetaDataReq meteaData = new DM2ContentIndexingDataContract.GetResultItemsMetaDataReq();
                        meteaData.input = downLoadReq.insertPoerRstReq.listOfItems;

                        // The request's item list is swapped for the list the metadata lookup
                        // returns, and that new list is what the offset sync and the later
                        // filtering see.
                        downLoadReq.insertPoerRstReq.listOfItems = new SearchUtils().GetDataContractResultItemsMetaData(meteaData, true);

                        IndexUtil.SyncRestoreOffsets(new ItemIndexSyncRequest(downLoadReq.insertPoerRstReq.listOfItems));
                    }

					addRtiResp = addDownLoadItems(downLoadReq, false, false, 0, 
					                              downLoadReq.grouping, eventOper, addToIndex);
                }
				else
				{
					// This error goes straight onto the response's errList, not through
					// AddErrorInfo, so it is not kept in errInfoList.
					CVGuiDataContract.ErrorInfo errInfo = utils.AddErrorInfo(9509, "There are no item to proceed for restore or download", functionName);

					if (addRtiResp.errList == null)
						addRtiResp.errList = new List<CVGuiDataContract.ErrorInfo>();
					addRtiResp.errList.Add(errInfo);
				}
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
				// Exceptions raised here, such as from the metadata lookup or the offset sync,
				// become error 1003 carrying the exception message.
				CVGuiDataContract.ErrorInfo errInfo = utils.AddErrorInfo(1003, ex.Message, functionName);

				if (addRtiResp.errList == null)
					addRtiResp.errList = new List<CVGuiDataContract.ErrorInfo>();
				addRtiResp.errList.Add(errInfo);
			}

			return addRtiResp;
		}

		/// <summary>
		/// Filters the request's items by restore type and submits the kept ones through Restore.
		/// Every exit goes through FinishResponse, so errors gathered with AddErrorInfo are
		/// attached. The request is changed in place: the container may be created, type 7 becomes
		/// 2, and the item list is replaced by the kept items.
		/// </summary>
		public CVGuiDataContract.AddRetrieveItemsResp addDownLoadItems(DM2ContentIndexingDataContract.DownLoadReq downLoadReq, bool isCompliancePolicy, bool forceAll, int jobId, 
		                                             eGroupingField groupingField, EventOperation eventOper, bool addToIndex)
		{
			string functionName = "DownLoad:addDownLoadItems";
			CVGuiDataContract.AddRetrieveItemsResp addRtiResp = new CVGuiDataContract.AddRetrieveItemsResp();

			GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Request received.");

			try
			{
				if (downLoadReq == null || downLoadReq.insertPoerRstReq == null)
				{
					// A null request or inner request fails with 1001 before any access check.
					AddErrorInfo(1001, "Invalid input", functionName);
					return FinishResponse(addRtiResp, functionName);
				}

				if (downLoadReq.container == null)
				{
					// Created when missing so that the access check and the Restore call can read
					// containerId and containerGuid.
					downLoadReq.container = new DM2ContentIndexingDataContract.Container();
				}

				DownLoadSet downLoadObj = new DownLoadSet();

				// Types 1, 2, 3 and 7, and the custom-location types, need read/write access on the
				// download set. The check runs before type 7 is remapped to 2, so type 7 is listed
				// here too.
				if ((downLoadReq.restoreType == 1) 
				    || (downLoadReq.restoreType == 2) 
				    || (downLoadReq.restoreType == 7) 
				    || (downLoadReq.restoreType == 3) 
				    || RestoreUtilities.IsRestoreToCustomLocationCategory(downLoadReq.restoreType))
				{
                    if (!downLoadObj.CheckForDownLoadAccess(downLoadReq.insertPoerRstReq.userguid, downLoadReq.container.containerId, dmContainer.Container_Access.Spec_DownloadSet_Read_Write))
                    {
                        AddErrorInfo(4003, "User does not have Edit previllage on the download set", functionName);
                        return FinishResponse(addRtiResp, functionName);
                    }
                }

                // Remapped only after the access check, so from here on type 7 follows every
                // type-2 rule, including keeping all items.
                if (downLoadReq.restoreType == 7)
                {
                    downLoadReq.restoreType = 2;
                }

                // This list holds the items that are kept and sent to Restore; dropped items are
                // only counted in totalNumberOfSkippedItems.
                List<GResultItem> skippedItems = new List<GResultItem>();
				GAppType appTypeDownload = new GAppType();

                if ((downLoadReq.insertPoerRstReq.listOfItems != null) && (downLoadReq.insertPoerRstReq.listOfItems.resultItem != null))
				{
                    GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Total Items For restore: [{0}]",
								downLoadReq.insertPoerRstReq.listOfItems.resultItem.Count);
                    foreach (GResultItem item in downLoadReq.insertPoerRstReq.listOfItems.resultItem)
					{
                        // For types 4, 14 and 1, email items that are not cloud items are kept at
                        // once. Any other item falls through to the per-type checks below, so for
                        // type 1 a non-email item is counted as skipped, because 1 is in none of
                        // the lists below.
                        if ((downLoadReq.restoreType == 4 ||
							downLoadReq.restoreType == 14 ||
							downLoadReq.restoreType == 1) &&
						    Utilities.isEmailTypeIDA(item.appType, item.dataType) &&
							!Utilities.isCloudTypeIDA(item.appType))
						{
							skippedItems.Add(item);
							continue;
						}

                        // Each remaining type keeps one kind of item: 3 keeps Lotus Notes items,
                        // 13 file-system items and 15 SharePoint items, while types 2, 6, 8, 9,
                        // 10, 11 and 12 keep every item. Example: type 13 with one file-system
                        // item and one SharePoint item keeps the first and adds one to the skipped
                        // count.
                        if (downLoadReq.restoreType == 3 && Utilities.isLotusNotesTypeIDA(item.appType))
						{
							skippedItems.Add(item);
						}
                        else if (downLoadReq.restoreType == 13 && Utilities.isFileSystemTypeIDA(item.appType))
                        {
                            skippedItems.Add(item);
                        }
                        else if (downLoadReq.restoreType == 15 && Utilities.isSharePointTypeIDA(item.appType))
                        {
                            skippedItems.Add(item);
                        }
                        else if ((downLoadReq.restoreType == 2) ||
                                 (downLoadReq.restoreType == 6) ||
                                 (downLoadReq.restoreType == 10) ||
                                 (downLoadReq.restoreType == 8) ||
                                 (downLoadReq.restoreType == 9) ||
                                 (downLoadReq.restoreType == 11) ||
								 (downLoadReq.restoreType == 12))
                        {
                            skippedItems.Add(item);
                        }
						else
						{
							totalNumberOfSkippedItems++;
						}
					}
				}
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 2, "GResultItems or list is null .....");
                }

                // When nothing was kept, the error depends on the restore type; type 7 arrives
                // here as 2 and gets the generic 9509.
                if (skippedItems != null && skippedItems.Count > 0)
				{
					// Type 4 needs the kept items to be all of one mail kind, as judged by
					// HasSingleAppType; otherwise it records 9516 and submits nothing.
					if (downLoadReq.restoreType == 4 && !HasSingleAppType(skippedItems))
					{
						AddErrorInfo(9516, "Has multiple appType(both PST&NSF) in restoreToINBOX option ", functionName);
					}
					else
					{
						GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Total Items Sent To restore after filter: [{0}]",
															   skippedItems.Count);

						Restore restoreObj = new Restore();

                        // Restore receives the same inner request object, now holding only the
                        // kept items.
                        downLoadReq.insertPoerRstReq.listOfItems.resultItem = skippedItems;

						restoreObj.localeId = localeId;

						restoreObj.externaldownloadId = extdownloadId;

                        // A zero or negative id is not passed, which leaves Restore's own value in
                        // place.
                        if (extSearchId > 0)
                        {
                            restoreObj.externalSearchId = extSearchId;
                        }

						addRtiResp = restoreObj.addRestoreItems(downLoadReq.insertPoerRstReq, downLoadReq.restoreType,
																downLoadReq.downLoadDesc, downLoadReq.container.containerGuid, 
																forceAll, isCompliancePolicy,
                                                                jobId, groupingField, eventOper, addToIndex);
						totalItemsSubmitted = restoreObj.totalItemsSubmitted;
						totalNumberOfRestoredItems = restoreObj.totalNumberOfRestoredItems;

						if (totalNumberOfSkippedItems > 0)
						{
							GlobalInitializer.getLogger().DebugLvl(functionName, 1,
							                                       " Total number of items skipped due to invalid restore apptypes (or so):[{0}]",
							                                       totalNumberOfSkippedItems);
						}

						// Restore's skipped items are added on top of the items this method's
						// filter dropped, and the sum is logged.
						if (restoreObj.totalNumberOfItemsSkipped > 0)
                        {
							totalNumberOfSkippedItems += restoreObj.totalNumberOfItemsSkipped;

							GlobalInitializer.getLogger().DebugLvl(functionName, 1,
							                                       " Total number of items skipped after considering skip list :[{0}]",
							                                       totalNumberOfSkippedItems);
                        }
					}
				}
                else if (downLoadReq.restoreType == 3)
				{
					AddErrorInfo(9512, "no items applicable for NSF", functionName);
				}
                else if (downLoadReq.restoreType == 1)
                {
					AddErrorInfo(9511, "no items applicable for pst", functionName);
                }
                else if (RestoreUtilities.IsRestoreToCustomLocationCategory(downLoadReq.restoreType))
                {
					AddErrorInfo(9535, string.Format("no items applicable for current restore to custom location operation. restore type: [{0}]", downLoadReq.restoreType), functionName);
                }
                else
                {
                    AddErrorInfo(9509, "There are no item to proceed for restore", functionName);
                }
            }
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
				// Any exception is recorded as 1003, and the method still returns through
				// FinishResponse with whatever response had been built so far.
				AddErrorInfo(1003, ex.Message, functionName);
			}

			return FinishResponse(addRtiResp, functionName);
		}

		/// <summary>
		/// Returns the response unchanged when errInfoList is empty. Otherwise it appends each
		/// error from the response's own errList that errInfoList does not already contain, then
		/// sets the response's errList to errInfoList itself, so the response and this instance
		/// share one list object. Only in that case is a null response replaced by a new one.
		/// </summary>
		private CVGuiDataContract.AddRetrieveItemsResp FinishResponse(CVGuiDataContract.AddRetrieveItemsResp addRtiResp, string functionName)
		{
			if (errInfoList != null && errInfoList.Count > 0)
			{
				if (addRtiResp == null)
				{
					addRtiResp = new CVGuiDataContract.AddRetrieveItemsResp();
				}

				if (addRtiResp.errList != null && addRtiResp.errList.Count > 0)
				{
					foreach (var error in addRtiResp.errList)
					{
						if (!errInfoList.Contains(error))
						{
							errInfoList.Add(error);
						}
					}
				}

				addRtiResp.errList = errInfoList;
			}

			GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Response sent");

			return addRtiResp;
		}

		/// <summary>
		/// Check the downloadname that the user want to enter is unique or not.
		/// </summary>
		public bool isDownLoadNameUsed(string downloadName, string userGuid, string downLoadSetID)
		{
			bool isExist = false;

			string functionName = "DownLoad:isDownLoadNameUsed";
			GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received.");

			try
			{
				GlobalInitializer.getLogger().DebugLvl(functionName, 5, 
				                                       "Params :- downloadName : [{0}],userGuid : [{1}],downloadSetId :[{2}]",
														downloadName,
														userGuid,
														downLoadSetID);

				// An empty or null name returns false without a lookup. The lookup passes an empty
				// string in the first position, so userGuid is used only for logging; exceptions
				// also give false.
				if (!string.IsNullOrEmpty(downloadName))
				{
                    DownLoadSet downloadSetObj = new DownLoadSet();
				    isExist = downloadSetObj.IsDescriptionUsed(String.Empty, downloadName, downLoadSetID);
				}
				else
                {
					GlobalInitializer.getLogger().DebugLvl(functionName, 2, "downloadName is null.. IsDescriptionUsed() is not called.");
                }
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
			}

			GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response sent with return value : [{0}]", isExist);

			return isExist;
		}


		/// <summary>
		/// returns the shared file name
		/// </summary>
		/// <param name="downloadId"></param>
		/// <returns></returns>
		public string getSharedFileName(string downloadId)
		{
			string functionName = "Download:getSharedFileName";

			string sharedFileName = "";
			try
			{
				GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Input DownloadId : [{0}]", downloadId);
				dmShare dmShareObj = new dmShare();
				DataTable shareTable = dmShareObj.SelectSharedFileName(downloadId);

				// A name is taken only when exactly one share row matches; zero or several rows
				// leave it empty.
				if (shareTable != null && shareTable.Rows.Count == 1)
				{
					sharedFileName = shareTable.Rows[0].Field<string>(dmShare.Columns.zFileName.ToString());
				}

				// Keeps only the part after the last separator, checking backslashes first.
				// Example: a\b/c.zip gives b/c.zip, and dir/c.zip gives c.zip.
				if (sharedFileName.Contains('\\'))
				{
					sharedFileName = sharedFileName.Substring(sharedFileName.LastIndexOf('\\') + 1);
				}
				else if (sharedFileName.Contains('/'))
				{
					sharedFileName = sharedFileName.Substring(sharedFileName.LastIndexOf('/') + 1);
				}
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
			}

			return sharedFileName;
		}

		/// <summary>
		/// API to validate token.
		/// </summary>
		/// <param name="downloadId"></param>
		/// <param name="token"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool isValidURL(string downloadId, string token, int mode)
		{
			string functionName = "DownLoad:isValidURL()";
			bool isValidURL = false;

			try
			{
				GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Input DownloadId:[{0}] mode :[{1}]",
														downloadId, mode);

				dmShare dmShareObj = new dmShare();
				DataTable dt = dmShareObj.Select(downloadId, token, mode);

				// The token counts as valid only when exactly one share row matches the id, token
				// and mode together; zero or several rows, or an exception, give false.
				if (dt != null && dt.Rows.Count == 1)
				{
					isValidURL = true;
				}
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
			}

			return isValidURL;
		}


		/// <summary>
		/// Get the download status using the status getter class. This function is used to check if the task completed or not.
		/// </summary>
		public virtual EJobStatus GetAndUpdateDownloadStatus(string downloadId)
		{
			string functionName = "DownLoad:isDownloadComplete()";
			// Stays undefined when the id is empty, when no row is found, or when an exception is
			// thrown before a status is set.
			EJobStatus status = EJobStatus.CV_JOB_STATUS_UNDEFINED;

			// Created outside the try so the finally block below can use it to write the failed
			// state.
			dmDownload downloadObj = new dmDownload();
			try
			{
				GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Input DownloadId : [{0}]", downloadId);

				if (!string.IsNullOrEmpty(downloadId))
				{
					DataTable dt = downloadObj.Select("", downloadId, "", EDMAttribute.All);

					if (dt != null && dt.Rows.Count > 0)
					{
						int downloadStatus = 0;
						int attribute = 0;
						// Without a Status column, downloadStatus stays 0, which takes the
						// not-complete path below.
						if (dt.Columns.Contains(dmDownload.Columns.Status.ToString()))
						{
							downloadStatus = dt.Rows[0].Field<int>(dmDownload.Columns.Status.ToString());

							try
							{
								// The attribute is read only for the log line, with -1 when the
								// column is missing; a failure reading it is logged and does not
								// stop the status check.
								attribute = dt.Columns.Contains(dmDownload.Columns.Attribute.ToString()) ? dt.Rows[0].Field<int>(dmDownload.Columns.Attribute.ToString()) : -1;
								GlobalInitializer.getLogger().DebugLvl(functionName, 2,
								                                       "downloadId: [" + downloadId + "], " +
								                                       $"status: [{downloadStatus}], " +
								                                       $"attribute: [{attribute}]");
							}
							catch (Exception ex) { GlobalInitializer.getLogger().logException(functionName, ex); }
						}
						else
						{
							GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Status is not available for downloadId : [{0}]", downloadId);
						}

						// A stored status of 100 is taken as complete with no further checks; any
						// other value is resolved through the job or the worker process.
						if (downloadStatus != 100)
						{
							int dlsgId = 0;
							if (dt.Columns.Contains(dmDownload.Columns.dlsgId.ToString()))
							{
								dlsgId = dt.Rows[0].Field<int>(dmDownload.Columns.dlsgId.ToString());
							}

							// A positive dlsgId means the job status lookup decides the result.
							if (dlsgId > 0)
							{
								JobStatus jobs = new JobStatus();
								status = jobs.GetjobStatus(dlsgId);
							}
							else
							{
								int downLoadType = dt.Rows[0].Field<int>(dmDownload.Columns.DownloadType.ToString());

								// Download types equal to one of the EDMDownloadFileType values
								// from 6 through 11 are watched through the export process; every
								// other type is watched through the zip process.
								string processToBeChecked = (from int n in Enum.GetValues(typeof(EDMDownloadFileType))
																		where n >= 6
                                                                        && n <= 11
                                                               select n).ToList().Contains(downLoadType)
                                                             ? "CVExportSearchResults.exe" : "DM2ZipFiles.exe";

								//check whether export or fileDownload is still running.
								int procId;
								// A matching process keeps the status running, whatever the
								// database holds.
								bool isTaskRunning = IsProcessRunning(processToBeChecked, downloadId, out procId);
								if (isTaskRunning)
								{
									status = EJobStatus.CV_JOB_STATUS_RUNNING;
									GlobalInitializer.getLogger().DebugLvl(functionName, 2,
									                                       "{0} running with processID:[{1}] for downloadId:[{2}], returning status as running",
									                                       processToBeChecked, procId, downloadId);
								}
								else
								{
									// With no process running, the committed database status
									// decides: 100 gives completed, and any other value gives
									// failed.
									int statusInDB = downloadObj.GetCommittedStatus(downloadId);
									status = statusInDB != 100 ? EJobStatus.CV_JOB_STATUS_FAILED : EJobStatus.CV_JOB_STATUS_COMPLETED;

									GlobalInitializer.getLogger().DebugLvl(functionName, 2,
									                                       "No " + processToBeChecked + " is runnning for downloadId:[" + downloadId + "], " +
									                                       $"status from DB: {statusInDB}, " +
									                                       "returning status as " + status.ToString());
								}
							}
						}
						else
						{
							status = EJobStatus.CV_JOB_STATUS_COMPLETED;
							GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Download completed for downloadId : [{0}]", downloadId);
						}
					}
					else
					{
						GlobalInitializer.getLogger().DebugLvl(functionName, 2, "No rows returned for downloadId : [{0}]", downloadId);
					}
				}
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
			}
			finally
			{
				// Every path that ends in CV_JOB_STATUS_FAILED, including one returned by the job
				// status lookup, writes 502 to the download record; this also runs after a caught
				// exception.
				switch (status)
				{
					case EJobStatus.CV_JOB_STATUS_FAILED:
                        downloadObj.UpdateDownloadStatus(downloadId, 502);
						break;
				}
			}

			return status;
		}

		/// <summary>
		/// Returns true at the first process, across the given names in order, whose
		/// StartInfo.Arguments starts with downloadId; the search stops there.
		/// </summary>
		protected bool IsAnyProcessRunning(string[] processName, string downloadId)
		{
			bool isProcessRunning = false;

			foreach (var process in processName)
			{
				var processes = System.Diagnostics.Process.GetProcessesByName(process);

				if (processes != null)
				{
					var result = processes.Where(process1 => process1.StartInfo.Arguments.StartsWith(downloadId)).FirstOrDefault();

					if (result != null)
					{
						isProcessRunning = true;
						break;
					}
				}
			}

			return isProcessRunning;
		}

		/// <summary>
		/// Looks up processes by image name through WMI and reports whether any command line
		/// contains downloadId as a substring. When several match, procId holds the id of the last
		/// one enumerated; with no match it is 0.
		/// </summary>
		protected bool IsProcessRunning(string processName, string downloadId, out int procId)
		{
			bool isRunning = false;
			procId = 0;

			// Backslashes and single quotes are escaped so the name fits inside the quoted WQL
			// string. Example: O'x.exe becomes O\'x.exe in the query.
			string safeProcessName = (processName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
			ManagementObjectSearcher Searcher = new ManagementObjectSearcher(string.Format("select CommandLine, ProcessId from Win32_Process where Name='{0}'", safeProcessName));
			foreach (ManagementObject process in Searcher.Get())
			{
				// Processes whose command line comes back null are skipped.
				if (process["CommandLine"] != null && process["CommandLine"].ToString().Contains(downloadId))
				{
					procId = Convert.ToInt32(process["ProcessId"]);
					isRunning = true;
				}
			}

			return isRunning;
		}

		/// <summary>
		/// Waits until the download has ended; the end is given as Success, as
		/// ArchiveIndingFailOrPartialSuccess (done with errors) or as the failing status. When done,
		/// the file it produced is handed to the given receiver.
		/// </summary>
		public EJobStatus PollUntilCompleteToNewFileName(string downloadId, Action<string> receiveFileName)
		{
			// Statuses treated as still in progress; any other status ends the wait.
			EJobStatus[] pending = { EJobStatus.CV_JOB_STATUS_RUNNING, EJobStatus.CV_JOB_STATUS_UNDEFINED, EJobStatus.EJOB_STATUS_READY, EJobStatus.EJOB_STATUS_RUNNING,
				EJobStatus.EJOB_STATUS_SUBMITTED, EJobStatus.EJOB_STATUS_WAITING, EJobStatus.JOB_PENDING, EJobStatus.JOB_PENDING_TMP, EJobStatus.JOB_RUNNING,
				EJobStatus.JOB_SUBMITED, EJobStatus.JOB_WAITING, EJobStatus.Creating, EJobStatus.INIT_STATE, EJobStatus.Running, EJobStatus.Waiting };
			EJobStatus status = GetAndUpdateDownloadStatus(downloadId);
			// At most 1800 further checks, 2000 ms apart, so the wait lasts about 3600 s; a status
			// still pending after that is returned as it stands.
			for (int i = 0; i < 1800 && pending.Contains(status); i++)
			{
				Thread.Sleep(2000);
				status = GetAndUpdateDownloadStatus(downloadId);
			}

			// Other final statuses, such as failed, are returned unchanged, and no file is
			// reported for them.
			if (status == EJobStatus.CV_JOB_STATUS_COMPLETED || status == EJobStatus.JOB_COMPLETED || status == EJobStatus.Completed)
			{
				status = EJobStatus.Success;
			}
			else if (status == EJobStatus.CompletedWithErrors || status == EJobStatus.JOB_INCOMPLETE)
			{
				status = EJobStatus.ArchiveIndingFailOrPartialSuccess;
			}

			// The path is looked up with an empty userGuid, and the receiver is called only with a
			// non-empty path.
			string path = status == EJobStatus.Success || status == EJobStatus.ArchiveIndingFailOrPartialSuccess ? GetDownLoadFilePath(string.Empty, downloadId) : string.Empty;
			if (!string.IsNullOrEmpty(path) && receiveFileName != null)
			{
				receiveFileName(path);
			}
			return status;
		}

		/// <summary>
		/// Full path of the file a download produced (its cab path), or empty.
		/// </summary>
		public string GetDownLoadFilePath(string userGuid, string downloadId)
		{
			DataTable dt = new dmDownload().Select(userGuid, downloadId, string.Empty, EDMAttribute.All);
			// Returns empty when no row exists or the CabPath column is missing; only the first
			// row is read, and a null path also becomes empty.
			if (dt == null || dt.Rows.Count == 0 || !dt.Columns.Contains(dmDownload.Columns.CabPath.ToString()))
			{
				return string.Empty;
			}
			return dt.Rows[0].Field<string>(dmDownload.Columns.CabPath.ToString()) ?? string.Empty;
		}

		/// <summary>
		/// This function is to read a file and return a byte of array.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public byte[] downLoadFile(string path)
		{
			// Null is returned for an empty path or a missing file, so callers must check for null
			// rather than for an empty array.
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
            else
            {
				if (!File.Exists(path))
				{
					return null;
				}
            }

			FileInfo fi = new FileInfo(path);
			long count = fi.Length;

			FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			// The whole file is read into memory in one call, sized from the FileInfo.Length taken
			// before opening.
			byte[] bytes = br.ReadBytes((Int32)count);
			br.Close();
			fs.Close();
			return bytes;
		}

		/// <summary>
		/// Records into errInfoList only and logs at level 1; the caller sees the error once
		/// FinishResponse puts the list into a response.
		/// </summary>
		private void AddErrorInfo(int errCode, string errMessage, string functionName)
		{
			CVGuiDataContract.ErrorInfo errInfo = new CVGuiDataContract.ErrorInfo();

			errInfo.errorCode = (UInt32)errCode;
			errInfo.errorString = errMessage;

			errInfoList.Add(errInfo);
			GlobalInitializer.getLogger().DebugLvl(functionName, 1, errMessage);
		}

		/// <summary>
		/// Returns true only when the first item is an email type and either every item is Lotus
		/// Notes (when the first one is) or no item is (when the first one is not). Empty input, a
		/// non-email first item, mixed kinds or an exception give false.
		/// </summary>
		private bool HasSingleAppType(List<GResultItem> input)
		{
			string functionName = "DownLoad:HasSingleAppType";

			bool isNSF = false;
			try
			{
				if (input != null && input.Count > 0)
				{
					int firstAppType = input[0].appType;

					if (Utilities.isEmailTypeIDA(firstAppType))
					{
						// Example: three items with a Lotus Notes first item and cnt 3 give true;
						// a non-Lotus-Notes email first item with cnt 1 gives false.
						int cnt = input.Where(item => Utilities.isLotusNotesTypeIDA(item.appType)).Count();
						GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Count after filtering(for LN) : [{0}] for input :[{1}]", cnt, input.Count());

						if (Utilities.isLotusNotesTypeIDA(firstAppType) && cnt == input.Count())
						{
							GlobalInitializer.getLogger().DebugLvl(functionName, 3, "All items belong to Lotus Notes");
							isNSF = true;

						}
						else if (!Utilities.isLotusNotesTypeIDA(firstAppType) && cnt == 0)
						{
							GlobalInitializer.getLogger().DebugLvl(functionName, 3, "All items belong to Exchange Mail");
							isNSF = true;
						}
						else
                        {
							GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Inputs is of different apptypes");
						}
					}
				}
				else
				{
					GlobalInitializer.getLogger().DebugLvl(functionName, 3, "input is null or count is 0");
				}
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(functionName, ex);
			}

			return isNSF;
		}

	}
}
