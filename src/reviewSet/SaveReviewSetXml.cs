/*
 * Exports a review set container's result items to an XML file on disk and tracks each export
 * through a status stored per export id. exportReviewSet is the entry point. A status-check
 * request reads the stored status and, when only the container is known, also its export id. Any
 * other request first removes the container's earlier export files, then saveOperation either
 * reports an export already in STARTED state or records a new one through insertToDB and runs
 * saveToXMLFile on a new thread. That thread fetches the container's items in windows of 200 and
 * writes them between one opening and one closing root tag, then marks the export COMPLETED or
 * FAILED. Errors on the request path gather in errList and go back with the response, while the
 * background work reports only through the stored status.
 */
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using CVXmlManagedMsg.IR;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DM2ContentIndexingDataContract;
using System.Threading;
using CVXmlManagedMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using static DM2WebDB.dmContainerExport;
using static DM2WebDB.dmResultSet;

namespace com.pelvevel.biz.reviewSet
{
    public class SaveReviewSetXml
    {
        /// <summary>
        /// Collects errors added by exportReviewSet, saveOperation and getStatus on this instance.
        /// exportReviewSet attaches the list to the response when it is non-empty, and nothing in
        /// this class clears it.
        /// </summary>
        private List<Error> errList = null;

        /// <summary>
        /// Shared data-access object used for status lookups, export details and the DeleteFilePath
        /// call. insertToDB, saveToXMLFile and GetAllDestinationPath create their own
        /// dmContainerExport instances instead.
        /// </summary>
        private dmContainerExport dmContExpt = null;

        public SaveReviewSetXml()
        {
            errList = new List<Error>();
            dmContExpt = new dmContainerExport();
        }

        /// <summary>
        /// Picks one of four paths. A null request gives error 1001. A status check needs an
        /// exportId or a containerGuid. A request with a containerGuid starts or reports an export.
        /// Anything else gives error 1001 "Invalid input". An exception on any path is logged and
        /// added as error 1003, and the partly filled response is still returned.
        /// </summary>
        public ExportReviewSetResp exportReviewSet(ReviewSetDetailsReq req)
        {
            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 3, "Request received.. ");

            ExportReviewSetResp resp = new ExportReviewSetResp();

            try
            {
                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "Request : [{0}]", utils.EncodeWrapper(req));

                if (req == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 1,
                        "ReviewSetDetailsReq is null. Cant proceed further");
                    errList.Add(utils.createErrorObj(1001,
                          "ReviewSetDetailsReq is null. Cant proceed further"));
                }
                else if (req.isStatusCheck)
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 3, "Status check Request ");

                    // A status check needs at least one of the two ids, because getStatus looks
                    // the export up by exportId and containerGuid together.
                    if (string.IsNullOrEmpty(req.exportId) && string.IsNullOrEmpty(req.containerGuid))
                    {
                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 1,
                            "Export Id & ReviewSet Id is null for Status check request.");

                        errList.Add(utils.createErrorObj(1001,
                              "Export Id & ReviewSet Id  is null for Status check request"));
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 3, "Export Id : [{0}]", req.exportId);

                        // getStatus yields UNKNOWN when no stored value is found or the lookup
                        // throws, so the response then carries UNKNOWN and no exportId.
                        resp.status = getStatus(req.exportId, req.containerGuid);

                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "Status : [{0}]", resp.status.ToString());

                        // Only a completed or running export gets an exportId in the response.
                        // FAILED or UNKNOWN comes back with the status alone.
                        if ((resp.status == eExportStatus.COMPLETED || resp.status == eExportStatus.STARTED))
                        {
                            // When only the container is known, the export id and a fresh status
                            // are read from the container's export details row. That status
                            // replaces the one getStatus returned.
                            if (string.IsNullOrEmpty(req.exportId))
                            {
                                // Get the entry which is in complete/running state
                                // set resp.status and resp.exportId

                                DataTable dt = this.dmContExpt.getReviewSetExportDetails(req.containerGuid);

                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "getReviewSetExportDetails returned count : [{0}]", dt.Rows.Count);

                                    // Assumption : Table returns only one entry
                                    // Only Export id is filtered and returned
                                    resp.exportId = dt.Rows[0][dmContainerExport.eDMContainerExport.ExportId.ToString()].ToString();

                                    // Only Status has been filtered and returned
                                    resp.status = getEnum(dt.Rows[0][dmContainerExport.eDMContainerExport.Status.ToString()].ToString());
                                }
                                else
                                {
                                    // The response then keeps the status from getStatus and has no
                                    // exportId.
                                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "getReviewSetExportDetails returned null or 0 count");
                                }
                            }
                            else
                            {
                                // With an explicit exportId, the id is echoed back unchanged next
                                // to the stored status.
                                resp.exportId = req.exportId;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(req.containerGuid))
                {
                    // Earlier export files for the container are removed before a new export is
                    // recorded, unless an export is still running. The export continues whether
                    // or not that cleanup succeeds.
                    if (getStatus(req.exportId, req.containerGuid) != eExportStatus.STARTED)
                    {
                        // The boolean result is only logged. Cleanup is false only when the guid
                        // is empty or an exception occurs, and a file that could not be deleted
                        // does not make it false.
                        if (DeleteDestPathForContainer(req.containerGuid))
                        {
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "DeleteDestPathForContainer returned true");
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "DeleteDestPathForContainer returned false");
                        }
                    }

                    // saveOperation runs getStatus again. This repeats the lookup done just above,
                    // so an export that became STARTED in between is reported rather than started
                    // twice.
                    saveOperation(req.exportId, req.containerGuid, ref resp); 
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 1,
                          "Request Containes  NULL Container GUID and also Status check as False. Request XML : [{0}]",
                          XmlManagedMsg.XMLEncoder.encode(req));

                    errList.Add(utils.createErrorObj(1001,
                          "Invalid input"));
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::exportReviewSet", ex);
                errList.Add(utils.createErrorObj(1003,
                    ex.Message));
            }

            // Errors from every branch, including those added inside getStatus and saveOperation,
            // reach the caller only through this assignment.
            if (resp != null && errList != null && errList.Count > 0)
                resp.errList = errList;

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 5, "Response : [{0}]", utils.EncodeWrapper(resp));

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::exportReviewSet", 3, "Response Sent.. ");

            return resp;
        }

        /// <summary>
        /// Decides between reporting a running export and starting a new one. A STARTED status
        /// returns the existing export id, taken from the container's details row when the caller
        /// gave none. Any other status inserts a new export record and writes the file on a
        /// separate thread. resp is filled in place, and failures are added to errList as error
        /// 1005 or 1003.
        /// </summary>
        private void saveOperation(string exportId, string containerGuid, ref ExportReviewSetResp resp)
        {
            try
            {
                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 5, "Request received.. with exportId :[{0}],conatinerId : [{1}]"
                    , exportId, containerGuid);

                eExportStatus status = getStatus(exportId, containerGuid);

                if (status == eExportStatus.STARTED)
                {
                    // Without an exportId, the running export's id is read from the container's
                    // details. If no row comes back, resp.exportId stays unset, but the status
                    // below is still STARTED.
                    if (string.IsNullOrEmpty(exportId))
                    {
                        // Get the entry which is in complete/running state
                        // set resp.status and resp.exportId

                        DataTable dt = this.dmContExpt.getReviewSetExportDetails(containerGuid);

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Assumption : Table returns only one entry
                            // Only Export id is filtered and returned
                            resp.exportId = dt.Rows[0][dmContainerExport.eDMContainerExport.ExportId.ToString()].ToString();

                            // Only Status has been filtered and returned
                            resp.status = getEnum(dt.Rows[0][dmContainerExport.eDMContainerExport.Status.ToString()].ToString());
                        }

                    }
                    else
                    {
                        resp.exportId = exportId;
                    }

                    // Set after the details lookup, so STARTED is reported even if that row held
                    // another status string.
                    resp.status = eExportStatus.STARTED;
                }
                else
                {
                    string newExportId = string.Empty;
                    // insertToDB assigns the new GUID to newExportId through the ref parameter
                    // even when it then fails. Only a non-empty filePath means a record was
                    // stored.
                    string filePath = this.insertToDB(containerGuid, ref newExportId);

                    if (string.IsNullOrEmpty(filePath))
                    {
                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 1,
                            "Insert to DB FAiled");

                        errList.Add(utils.createErrorObj(1005,
                            "Insert to DB FAiled"));
                    }
                    else
                    {
                        // The delegate captures newExportId, filePath and containerGuid, so the
                        // thread works on this export's values even though the method returns at
                        // once.
                        ThreadStart ts = delegate ()
                        {
                            this.saveToXMLFile(newExportId, filePath, containerGuid);
                        };

                        // This is a plain new Thread, so it is a foreground thread. The caller
                        // gets STARTED and the new id before any item is written and learns the
                        // outcome by sending status checks later.
                        Thread t = new Thread(ts);
                        t.Start();

                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 3, "Threading call started..");

                        resp.status = eExportStatus.STARTED;
                        resp.exportId = newExportId;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::getStatus", ex);
                errList.Add(utils.createErrorObj(1003,
                    ex.Message));
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 5, "Response Sent.. ");
        }

        /// <summary>
        /// Asks the data layer for the stored status of an export, identified by exportId,
        /// containerId or both. The object it gets back is parsed with getEnum. A null result or an
        /// exception gives UNKNOWN, and an exception also adds error 1003 to errList.
        /// </summary>
        private eExportStatus getStatus(string exportId, string containerId)
        {
            eExportStatus status = eExportStatus.UNKNOWN;

            try
            {
                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 5, "Request received.. with exportId :[{0}]"
                    , exportId);

                // Either argument may be empty. exportReviewSet calls this with whichever ids the
                // request carried.
                object strStatus = this.dmContExpt.getReviewSetExportStatus(exportId, containerId);

                if (strStatus == null)
                {
                    // Value not passed in the Export, return emtpy
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 2,
                        "Value not found for the export Id : [{0}]", exportId);
                }
                else
                {
                    // Store in the response object
                    status = getEnum(strStatus.ToString());
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::getStatus", ex);
                errList.Add(utils.createErrorObj(1003,
                    ex.Message));
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::getStatus", 5, "Response Sent.. with status [{0}] ", status.ToString());

            return status;
        }

        // Inserts the data into the database
        private string insertToDB(string containerId, ref string exportId)
        {
            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::insertToDB", 3, "Request received.. ");
            string filePath = string.Empty;
            try
            {
                // Each export gets a fresh GUID. The caller sees it through the ref parameter
                // whether or not the insert below succeeds.
                exportId = System.Guid.NewGuid().ToString();
                string status = eExportStatus.STARTED.ToString();
                // Taken once in UTC. Its Ticks name the export's folder, and the same DateTime
                // value is stored with the record.
                DateTime date = DateTime.UtcNow;

                string destPath = string.Empty;
                string restoreRoot = dmConf.getRestoreFolderPath();
                // The resulting layout is <restoreRoot>\<containerId>\<ticks>\<containerId>.xml.
                // For container "abc" that is <restoreRoot>\abc\<ticks>\abc.xml, so repeated
                // exports of one container land in separate tick-named folders.
                string strFolderName = restoreRoot + "\\" + containerId + "\\" + date.Ticks.ToString();

                destPath = strFolderName + "\\" + containerId.ToString() + ".xml";

                // containerId goes into the path unchanged. A value such as "..\..\x" resolves
                // above restoreRoot, fails this check and yields an empty filePath, so no folder
                // or record is created.
                if (!IsInsideFolder(restoreRoot, strFolderName) || !IsInsideFolder(restoreRoot, destPath))
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::insertToDB", 1,
                        "Destination path is outside the restore folder for containerId : [{0}]", containerId);
                    filePath = string.Empty;
                }
                else
                {
                    // The folder is created before the record is inserted. If the insert then
                    // fails, the empty folder stays and an empty path is returned.
                    DirectoryInfo folder = new DirectoryInfo(strFolderName);
                    if (!folder.Exists)
                    {
                        folder.Create();
                    }

                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::insertToDB", 3, "Destnation Path : [{0}]", destPath);

                    // return empty string if record is not inserted
                    if (new dmContainerExport().InsertDMDownloadExport(exportId, containerId, destPath, date, status))
                    {
                        filePath = destPath;
                    }
                    else
                    {
                        filePath = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, for example from path resolution or folder creation, are only logged
                // here, and filePath keeps whatever value it had.
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::insertToDB", ex);
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::insertToDB", 3, "Response Sent.. ");

            return filePath;
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests whether path starts with baseFolder plus
        /// a trailing separator, ignoring case. The separator keeps sibling folders out. With base
        /// "C:\R", the root becomes "C:\R\", so "C:\R2\x.xml" is rejected and "C:\r\a\b.xml" is
        /// accepted.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder + "\\");
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on the thread started by saveOperation. It writes all of the container's result
        /// items to filePath and records COMPLETED or FAILED for exportId. Nothing is added to
        /// errList here, so the outcome is visible only through the stored status. An exception is
        /// only logged, and the status is not updated on that path.
        /// </summary>
        public void saveToXMLFile(string exportId, string filePath, string containerId)
        {
            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 3, "Request received.. ");

            try
            {
                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 4,
                        "Details --> exportId: [{0}] containerId : [{1}]  filePath : [{2}]"
                        , exportId, containerId, filePath);

                // With a missing path or container nothing is written, and the export's status is
                // left as it was.
                if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(containerId))
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 1,
                        "filePath or containerId is null");
                }
                else
                {
                    dmContainerExport dm = new dmContainerExport();
                    // The total item count decides between the batched path and the empty-file
                    // path. It is read once, so items added during the export are not fetched
                    // beyond this count.
                    long count = new dmRestoreBinItem().getResultSetCountInfoForContainerId(containerId);

                    bool flag = false;
                    if (count > 0)
                    {
                        // numOfRows works as the end index of the current window and i as its
                        // start. The windows run 1–200, 201–400 and so on, as the stIndex/endIndex
                        // log shows.
                        long numOfRows = 200;
                        bool isFirstCall = true;
                        bool isLastCall = false;

                        // For count = 450 the loop makes three passes: 1–200, 201–400, then
                        // 401–600. The third pass is the last call, and after it i becomes 601 >
                        // 450, which ends the loop.
                        for (long i = 1; i <= count;)
                        {
                            // if count is less than numOfrows fetch only count value
                            // in the first request.
                            // eg. in this case only one iteration will happen
                            if (count <= numOfRows)
                            {
                                isLastCall = true;
                            }

                            // Each batch is fetched through a new dmRestoreBinItem. A null or
                            // empty table still counts as success, because write only needs to
                            // open or append to the file.
                            if (write(new dmRestoreBinItem().getResultSetInfoForContainerId(containerId, i, numOfRows), filePath,
                                isFirstCall, isLastCall))
                            {
                                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 5,
                                    "Batch Success for containerId : [{0}],stIndex : [{1}],endIndex :[{2}]", containerId, i, numOfRows);
                                // The window moves forward only after a successful write. After
                                // 1–200 it becomes 201–400.
                                i = numOfRows + 1;
                                numOfRows += 200;

                                // if any one batch is success then mark complete
                                // it indicates atleast some data is present.>
                                flag = true;

                                // After the first successful batch, later writes append to the
                                // file instead of recreating it.
                                if (isFirstCall)
                                    isFirstCall = false;
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 2, "Batch process failed");
                                // mark completion as false
                                flag = false;
                                // A failed batch stops the loop before the closing tag is written,
                                // so the file holds only the root opening tag and earlier batches,
                                // and the export is marked FAILED.
                                break;
                            }
                        }

                        if (flag)
                        {
                            // flag is true here only if every batch up to the last succeeded,
                            // because any failure sets it false and breaks out.
                            dm.updateExportStatus(exportId, eExportStatus.COMPLETED.ToString());
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 5,
                                    "Updated status Completed for exportId : [{0}]...", exportId);
                        }
                        else
                        {
                            dm.updateExportStatus(exportId, eExportStatus.FAILED.ToString());
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 5,
                                    "Updated status Failed for exportId : [{0}]...", exportId);
                        }
                    }
                    else
                    {
                        // count is zero
                        // create a blank xml file marking the start & end 
                        // marking it as success


                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 2,
                            "No Items to add. creating empty xml");

                        // A single call with no data and both flags set produces a file holding
                        // only the opening and closing root tags.
                        if (write(null,
                            filePath,
                                true,
                                true))
                        {
                            dm.updateExportStatus(exportId, eExportStatus.COMPLETED.ToString());
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 5,
                                    "Updated status Completed for exportId : [{0}]...", exportId);
                        }
                        else
                        {
                            dm.updateExportStatus(exportId, eExportStatus.FAILED.ToString());
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 5,
                                    "Updated status Failed for exportId : [{0}]...", exportId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::saveToXMLFile", ex);
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::saveToXMLFile", 3, "Response Sent.. ");
        }

        /// <summary>
        /// Assumes that the passed datatable structure row contains value in index 0.
        /// Executes append operation on the directory
        /// </summary>
        /// <param name="dt">Data </param>
        /// <param name="filePath"> File path</param>
        /// <param name="isFirstCall">Check if its the first call , this indicated creation of new file</param>
        /// <param name="isLastCall">Check to indicate the closure of file to flush buffer</param>
        /// <returns></returns>
        static private bool write(DataTable dt, string filePath, bool isFirstCall, bool isLastCall)
        {
            // Creates the file on the first call and appends on later calls. It writes the root
            // opening tag first, one line per row from column 0, and the closing tag last. It
            // returns false for an empty path or when any I/O step throws, and true otherwise,
            // including when dt is null or empty.
            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::write", 5, "Request received.. ");

            bool status = false;

            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    FileInfo fileinfo = new FileInfo(filePath);

                    // CreateText replaces any existing file at the path. AppendText adds to the
                    // end, so batches after the first must come with isFirstCall false.
                    using (StreamWriter sw = (isFirstCall ? fileinfo.CreateText() : fileinfo.AppendText()))
                    {
                        if(isFirstCall)
                        {
                            // Write the starter tag open element
                            sw.WriteLine("<DM2ContentIndexing_GResultItems>");
                        }

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Each row's first column is written unchanged as one line. These
                                // lines become the child content of the root element, so the
                                // values must already be XML fragments for the file to be well
                                // formed.
                                sw.WriteLine(dr[0].ToString());
                            }
                        }

                        if (isLastCall)
                        {
                            // Write the ending tag close element
                            sw.WriteLine("</DM2ContentIndexing_GResultItems>");
                        }
                    }

                    // The using block has disposed the writer before this point, so the batch is
                    // flushed to disk before success is reported.
                    status = true;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::write", ex);
                status = false;
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::write", 5, "Response Sent.. ");

            return status;
        }

        /// <summary>
        ///  Convert a string representation of eExportStatus to a enum
        /// </summary>
        /// <param name="str">Value to be checked </param>
        /// <returns>value which eExportStatus holds</returns>
        internal static eExportStatus getEnum(string str)
		{
            // Enum.Parse here is case-sensitive. "COMPLETED" parses, while "completed", null or an
            // unknown name throws and falls back to UNKNOWN. A numeric string such as "2" parses
            // to that underlying value.
            eExportStatus status = eExportStatus.UNKNOWN;

            try
            {
                status = (eExportStatus)Enum.Parse(typeof(eExportStatus), str);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::getEnum", ex);

                // update the value to get undefined
                status = eExportStatus.UNKNOWN;
            }

            return status;
        }

        /// <summary>
        /// Returns export id and the file path to be deleted based on containerid
        /// </summary>
        /// <param name="containerGuid"></param>
        /// <returns></returns>
        private List<ExportIdMap> GetAllDestinationPath(string containerGuid)
        {
            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::GetAllDestinationPath", 5, "Request received.. ");

            List<ExportIdMap> listExIdMap = new List<ExportIdMap>();
            try
            {
                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::GetAllDestinationPath", 5, "ContainerGuid : [{0}] ", containerGuid);

                dmContainerExport dmExpt = new dmContainerExport();
                DataTable dt = dmExpt.getAllDestinationPath(containerGuid);

                if (dt != null && dt.Rows != null && dt.Rows.Count>0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::GetAllDestinationPath", 5, "Total Count : [{0}]", dt.Rows.Count);

                    ExportIdMap eMap = null;

                    foreach(DataRow dr in dt.Rows)
                    {
                        // Rows with a DBNull or empty ExportId are skipped, because the id is what
                        // gets passed on for deletion.
                        if(dr[eDMContainerExport.ExportId.ToString()] != DBNull.Value)
                        {
                            string exportId = dr[eDMContainerExport.ExportId.ToString()].ToString();

                            if(!string.IsNullOrEmpty(exportId))
                            {
                                eMap = new ExportIdMap();
                                eMap.exportId = exportId;

                                //destPath
                                if(dr[eDMContainerExport.destPath.ToString()] != DBNull.Value)
                                {
                                    eMap.filePath = dr[eDMContainerExport.destPath.ToString()].ToString();
                                }

                                listExIdMap.Add(eMap);
                            }
                        }
                    }

                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::GetAllDestinationPath", 5, "No Rows found to process..");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::GetAllDestinationPath", ex);
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::GetAllDestinationPath", 5, "Response Sent.. ");

            return listExIdMap;
        }

        /// <summary>
        /// Deletes all directory path against it
        /// </summary>
        /// <param name="containerGuid"></param>
        /// <returns></returns>
        public bool DeleteDestPathForContainer(string containerGuid)
        {
            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "Request received.. ");

            bool status = true;

            try
            {
                if(string.IsNullOrEmpty(containerGuid))
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 2, "Container guid passed is null or emtpy");
                    status = false;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "ContainerGuid : [{0}] ", containerGuid);

                    List<ExportIdMap> listExIdMap = GetAllDestinationPath(containerGuid);

                    if(listExIdMap != null && listExIdMap.Count>0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "Total Number of items : [{0}] ", listExIdMap.Count);

                        List<String> listFiles = new List<string>();

                        foreach(ExportIdMap map in listExIdMap)
                        {
                            // An export whose path is empty or whose file is already gone counts
                            // as cleared, so its id is still passed on.
                            if (string.IsNullOrEmpty(map.filePath) || !File.Exists(map.filePath))
                            {
                                listFiles.Add(map.exportId);
                            }
                            else if (FileOperation.DeleteFile(map.filePath))
                            {
                                listFiles.Add(map.exportId);
                            }
                        }

                        if(listFiles != null && listFiles.Count>0)
                        {
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "Total Number of items deleted : [{0}] ", listFiles.Count);

                            // For example, ids "a" and "b" become one string joined with
                            // Constants.SEMICOLON_SEPARATOR, which DeleteFilePath receives in a
                            // single call.
                            string semiFileList = utils.GetStringFromList(listFiles, Constants.SEMICOLON_SEPARATOR);
                            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "ExportIdList sent for deletion: [{0}] ", semiFileList);

                            if(this.dmContExpt.DeleteFilePath(semiFileList))
                            {
                                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "Deletion operation Success");
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "Deletion operation Failed");
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "List is null or count is 0");
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SaveReviewSetXml::DeleteDestPathForContainer", ex);
                status = false;
            }

            GlobalInitializer.getLogger().DebugLvl("SaveReviewSetXml::DeleteDestPathForContainer", 5, "Response Sent.. ");

            return status;
        }

        /// <summary>
        /// Local class, to hold values of export id and its corresponding file_path
        /// </summary>
        private class ExportIdMap
        {
            public string exportId;
            public string filePath;
            public ExportIdMap()
            {

            }
        }
    }
}
