/*
 * Abstract base that turns a Solr search request into exported report files. The caller first
 * calls init with the request and a source criteria object; init prepares the Solr request and
 * runs Initialize. Initialize detects cloud and multi-node mode and recreates a download folder.
 * It also takes value converters, display field names, summary info and sort-column handling from
 * the request's query parameters. ExportStream then checks streamed-mode use, builds the CSV or
 * JSON writer, submits the export through the source criteria, and hands the written files to
 * OnQueryComplete. OnComplete, called from there or later from outside in streamed mode, zips the
 * files, adds a summary text file and records the download status.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using CvDotNetCoreStub;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using static DM2WebLib.ValueConverter;
using SevenZip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CloudServerType = AppMsg.CloudServerType;

namespace com.pelvevel.biz.export
{
    /*
    * Interface supported by various exporter classes. 
    * Supporting methods to configure & write results by Solr based search
    */
    public abstract class SolrExportCriteria
    {
        #region Member variables
        /// <summary>
        /// Assigned in ExportStream. GetTotalResultCountSummaryString reads it, so any summary
        /// needs ExportStream to have run first.
        /// </summary>
        protected ExportStream exportStream;
        /// <summary>
        /// The constructor replaces this initial value with its argument.
        /// </summary>
        protected ExportResultsInput exportInput = new ExportResultsInput();
        protected SolrBaseSearchCriteria sourceSearchCriteria;
        protected CVSearchReq searchRequest;

        // sorting column, hopefully in the export results
        protected int sortColIndex = -1;

        #endregion

        #region Public methods
        /// <summary>
        /// Only stores the input; searchRequest and sourceSearchCriteria are set later by init.
        /// </summary>
        public SolrExportCriteria(ExportResultsInput expInput)
        {
            this.exportInput = expInput;
            
        }

        /// <summary>
        /// Reads searchRequest and sourceSearchCriteria, so it only works after init has set them.
        /// </summary>
        protected virtual void Initialize()
        {
            // Cloud mode
            IsCloudMode = AnalyticsEngineImpl.IsCloudMode(searchRequest?.listOfCIServer?[0].cloudID ?? 0);

            IsMultiNode = sourceSearchCriteria.GetIsMultiNode();

            // The folder under the restore path is named by downloadGUID, or by a fresh GUID when
            // none is given, so CSV exports without a download id still get their own folder.
            exportInput.downloadPath = Path.Combine(dmConf.getRestoreFolderPath(), string.IsNullOrEmpty(exportInput.downloadGUID) ?
                Guid.NewGuid().ToString(): exportInput.downloadGUID);
            // Any existing folder of that name is deleted with its contents first.
            CreateDirectory(this.exportInput.downloadPath);

            if (this.exportInput.convertFields == null)
            {
                this.exportInput.convertFields = new Dictionary<string, ValueConverterInput>();
            }

            // ValueConverterInput for file paths
            ValueConverterInput valueInput = new ValueConverterInput
            {
                convert = ValueConverter.ConvertFilePath,
                converterInput = null
            };
            // One converter instance serves both file path columns.
            exportInput.convertFields["FILE_FOLDER_SORT"] = valueInput;
            // Sample (Simple) log path, for better readability
            exportInput.convertFields["FILE_FOLDER_PATH"] = valueInput;

            // For summary info
            if (searchRequest.advSearchGrp?.cvSearchKeyword != null)
            {
                // summaryInfo is created on demand, so it stays null when no keyword, time zone or
                // user information is present.
                this.exportInput.summaryInfo = this.exportInput.summaryInfo ?? new ExportSummaryInput();
                this.exportInput.summaryInfo.keyword = this.searchRequest.advSearchGrp.cvSearchKeyword.keyword;
            }
            
            bool hasClientTimeZoneInfo = false;
            bool skipUnixTimeConversion = false;
            if(this.searchRequest.searchProcessingInfo?.queryParams != null && 
                this.searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                foreach (SearchParameters param in this.searchRequest.searchProcessingInfo.queryParams)
                {
                    // Parameter names are matched exactly and case-sensitively.
                    if(param != null && string.Equals(param.param, "JAVA_CLIENT_TIMEZONE_ID"))
                    {
                        hasClientTimeZoneInfo = true;
                        ValueConverterInput modifiedTimeConverter = new ValueConverterInput
                        {
                            convert = ValueConverter.ConvertToClientTime,
                            // Not used currently, but stored the zone id, in case same utility method is 
                            // used anywhere else ( where local zone is different from the result producer )
                            converterInput = param.value
                        };
                        // The client-time converter takes over MODIFIEDTIME, and the Unix-time
                        // block below is skipped.
                        exportInput.convertFields["MODIFIEDTIME"] = modifiedTimeConverter;
                        // There are two date/month representation for the same Cvent; short term hack is as follows.
                        exportInput.convertFields["MODIFIED_TIME_ROUND"] = modifiedTimeConverter;
                        exportInput.convertFields["FILE_ACCESSEDTIME"] = modifiedTimeConverter;
                        // summaryInfo is created here when neither a keyword nor the caller set it.
                        this.exportInput.summaryInfo = this.exportInput.summaryInfo ?? new ExportSummaryInput();
                        this.exportInput.summaryInfo.timezoneId = param.value;
                    }
                    else if (param != null && string.Equals(param.param, "SKIP_UNIX_TIME_CONVERSION"))
                    {
                        // From APIs where DB results clearly to be sent as-is (without any UnixTime conversion)
                        skipUnixTimeConversion = true;
                    }
                    else if (param != null && string.Equals(param.param, "RESPONSE_FIELD_DISP_NAME_LIST"))
                    {
                        // An explicit display name list here takes priority; the fallback below
                        // runs only without it.
                        this.exportInput.displayFieldNames = param.value.Split(',');
                    }
                    else if (param != null && string.Equals(param.param, "INTEGER_TO_YES_NO_FIELDS"))
                    {
                        // Empty entries are dropped, so "A,,B" converts A and B.
                        var boolFields = param.value.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                        var converter = new ValueConverterInput {convert = ValueConverter.ConvertToYesNoString
                        , converterInput = null};
                        foreach (string boolField in boolFields)
                        {
                            //ex: IS_ENCRYPTED, IS_COMPRESSED
                            exportInput.convertFields[boolField] = converter;
                        }

                    }
                }

                // The fallback needs RESPONSE_FIELD_LIST to be present, because .value is read
                // from the FirstOrDefault result. It runs before the sort-field block, so a sort
                // column appended there never enters the headers and is excluded later through
                // excludeFieldsIndex.
                if(this.exportInput.displayFieldNames == null)
                {
                    var fieldValue = this.searchRequest.searchProcessingInfo.queryParams
                        .FirstOrDefault(p => String.Equals(p.param, "RESPONSE_FIELD_LIST")).value;
                    List<string> fieldList = fieldValue.Split(',').ToList();
                    if (this.exportInput.excludeFieldsIndex != null)
                    {
                        // Indexes are removed from highest to lowest, so no removal shifts a
                        // pending position. For example, excluding [1,2] from a,b,c,d leaves a,d.
                        this.exportInput.excludeFieldsIndex.OrderByDescending(n => n).ToList().ForEach(n => fieldList.RemoveAt(n));
                    }
                    this.exportInput.displayFieldNames = fieldList.ToArray();
                }
            }
            // Unix-time conversion is the default when the request neither gives a client zone nor
            // asks to skip conversion.
            if (!hasClientTimeZoneInfo && !skipUnixTimeConversion)
            {
                ValueConverterInput modifiedTimeConverter = new ValueConverterInput
                {
                    convert = ValueConverter.ConvertToUnixTime,
                    converterInput = null
                };
                exportInput.convertFields["MODIFIEDTIME"] = modifiedTimeConverter;
                //DATE_DELETED should ideally be null and not be exported as 'int.min value'
                //CCR doesnt seem to be sending null values though we expect this; hence retaining
                //unixTime conversion for such results. Hopefully, we will be able to remove this
                //one fine day.
                exportInput.convertFields["DATE_DELETED"] = exportInput.convertFields["BACKUPTIME"] = modifiedTimeConverter;
            }


            //If it is a CSV export, add sortField as a included field for export
            if (!IsCloudMode && !IsMultiNode && 
                this.searchRequest.searchProcessingInfo?.queryParams != null && 
                this.searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                // Sort handling runs only in non-cloud, single-node mode, where the export can use
                // sortColIndex.
                var sortIndex = this.searchRequest.searchProcessingInfo.queryParams
                                .FindIndex(f => f.param == "SORTFIELD");
                var fieldIndex = this.searchRequest.searchProcessingInfo.queryParams
                                    .FindIndex(p => String.Equals(p.param, "RESPONSE_FIELD_LIST"));

                //Not iterating properly because, headers will not be sent to client until big result set written..
                if (fieldIndex != -1 && sortIndex != -1)
                {
                    var sortValue = this.searchRequest.searchProcessingInfo.queryParams[sortIndex].value;
                    var fieldList = this.searchRequest.searchProcessingInfo.queryParams[fieldIndex].value.Split(',').ToList();


                    //searching for sort field in current response field list (fl)
                    var tmpIndex = -1;
                    // The sort field is matched against the field list without regard to case.
                    var index = fieldList.FindIndex(f => string.Equals(f, sortValue, StringComparison.OrdinalIgnoreCase));
                    tmpIndex = index;

                    if (index == -1)
                    {
                        //This flow is where sorting field is not available in result set
                        //We need to remove it after sorting
                        fieldList.Add(sortValue);
                        // For example, with fl "a,b" and sort field "c", fl becomes "a,b,c",
                        // tmpIndex is 2, and index 2 is added to excludeFieldsIndex so the CSV
                        // writer drops that column.
                        tmpIndex = fieldList.Count - 1;
                        //Store the sort field index in searchparam (fl)
                        this.searchRequest.searchProcessingInfo.queryParams[fieldIndex].value = string.Join(",", fieldList);

                        if (exportInput.excludeFieldsIndex == null)
                        {
                            exportInput.excludeFieldsIndex = new List<int>();
                        }

                        //Cache the index of the sort field and remove it before writing the result set
                        exportInput.excludeFieldsIndex.Add(tmpIndex);
                    }
                    sortColIndex = tmpIndex;
                }
                else if(fieldIndex == -1)
                {
                    // Reached whenever the field list is missing, with or without a sort field.
                    throw new Exception("Export cannot work without field list ( fl)");
                }
            }
        }

        /// <summary>
        /// Recreating the folder means every export starts with an empty download folder.
        /// </summary>
        private void CreateDirectory(string path)
        {
            if (CVDirectory.Exists(path))
            {
                CVDirectory.Delete(path, true);
            }
            CVDirectory.CreateDirectory(path);
        }

        /// <summary>
        /// Both mode flags are set in Initialize and steer the handler type, streamed-mode checks
        /// and sort handling.
        /// </summary>
        protected bool IsCloudMode { get; set; }

        protected bool IsMultiNode { get; set; }

        /// <summary>
        /// True for cloud mode, multi-node mode or CSV output; ExportStream rejects streamed mode
        /// otherwise.
        /// </summary>
        protected virtual bool SupportStreamedMode
        {
            get
            {                
                return IsCloudMode ||
                       this.exportInput.outputType == CVExportSearchWriter.CVExportReport_csv ||
                       IsMultiNode;
            }
        }

        /// <summary>
        /// Set by CompressFiles and null until then.
        /// </summary>
        public string ZipFilePath { get; set; }

        public bool StreamedMode
        {
            get { return this.exportInput.streamedMode; }
        }

        public virtual string GetReportName()
        {
            return "AnalyticsReport";
        }
        protected virtual ExportType GetExportHandlerType()
        {
            ExportType exportType = ExportType.Export;
            // Score based sorting is supported only Solr based non cloud (single) instance..
            // Reason: In cloud, SolrImports are limited & TopSearchDocs take long time
            // & in C# Export infra, sortColIndex can't be manipulated for sorting cache (field)
            bool isCvOnPrem = searchRequest?.listOfCIServer?.Count > 0
                && searchRequest.listOfCIServer.Any(ci => ci.serverType == CloudServerType.clientcomputer);
            // && binds tighter than ||, so Paging is chosen for cloud mode without a client
            // computer server, or for any multi-node setup.
            if (IsCloudMode && !isCvOnPrem || IsMultiNode)
            {
                exportType = ExportType.Paging;
            }
            else if (this.searchRequest.searchProcessingInfo != null && 
                this.searchRequest.searchProcessingInfo.pageSize != 0)
            {
                // A non-zero page size selects TopSearchDocs; otherwise the plain Export handler
                // is used.
                exportType = ExportType.TopSearchDocs;
            }
            return exportType;
        }

        /// <summary>
        /// Stores the request and source criteria and prepares the Solr request, then runs
        /// Initialize, which depends on all three. A null source criteria is rejected with code
        /// 1001.
        /// </summary>
        internal virtual void init(CVSearchReq req, SolrBaseSearchCriteria baseCriteria)
        {
            if (baseCriteria == null)
            {
                throw new CustomException(1001, "Source criteria class cannot be null");
            }
            this.searchRequest = req;
            this.sourceSearchCriteria = baseCriteria;
            // Prepare the solr request
            this.sourceSearchCriteria.init(req);

            Initialize();
        }
                        
        protected virtual Stream SubmitExport()
        {
            return this.sourceSearchCriteria.Export(this.GetExportHandlerType(), this.exportInput);
        }

        /// <summary>
        /// Main entry point: any exception is logged and rethrown to the caller.
        /// </summary>
        public virtual CVStream ExportStream()
        {
            try
            {
                //Store user information for summary {timezone}
                if(this.searchRequest.userInformation != null)
                {
                    this.exportInput.summaryInfo = this.exportInput.summaryInfo ?? new ExportSummaryInput();
                    this.exportInput.summaryInfo.userName = this.searchRequest.userInformation.userName;
                }
                    

                // Streamed mode is refused when the mode or output type cannot stream.
                if (this.exportInput.streamedMode && !this.SupportStreamedMode)
                {
                    throw new Exception("Streamed mode not supported ");
                }
                // Streamed statistics exports are allowed only in cloud or multi-node mode.
                if (this.exportInput.streamedMode && this.exportInput.exportType == CVExportSearchType.CVExport_Statistics &&
                    !IsCloudMode && !IsMultiNode)
                {
                    throw new Exception("Statistics report export ( via streaming API) is supported only in cloud mode. ");
                }
                // The writer is built before submission, so the display names and excluded indexes
                // from Initialize reach the CSV writer.
                this.exportInput.reportWriter = this.CreateFinalWriter();
                this.exportInput.getSummary = IsSummaryFileNeeded;
                Stream stream = this.SubmitExport();
                // The as-cast gives null for any other Stream type, and the check below turns that
                // into an error.
                this.exportStream = stream as ExportStream;
                if(this.exportStream == null)
                {
                    throw new Exception("Solr ExportStream is null.. ");
                }
                this.OnQueryComplete(exportStream.OutputFiles);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SolrExportCriteria:Export", ex);
                throw;
            }
            return exportStream;
        }

        /// <summary>
        /// In streamed mode the caller must call OnComplete itself after reading.
        /// </summary>
        protected virtual void OnQueryComplete(List<string> output)
        {
            // In streamed mode, OnComplete will be called only after reading all the streams ( call from outside )
            if (!exportInput.streamedMode)
            {
                OnComplete(output);
            }
        }

        protected virtual void OnComplete(List<string> output)
        {
            try
            {
                GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:OnComplete", 2,
                    "Final output: {0}", output != null ? string.Join(",", output) : "null");


                bool allOutputCreated = false;
                long size = 0;

                // An empty list counts as all created, because All is true on an empty sequence.
                if (output != null && output.All(f => CVFile.Exists(f)))
                {
                    allOutputCreated = true;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:OnComplete", 2,
                    "Not all output files available for processing");
                }
                  
                // Without a download GUID nothing is zipped or recorded, and the files stay in the
                // folder.
                if (!string.IsNullOrEmpty(this.exportInput.downloadGUID))
                {
                    if (allOutputCreated)
                        {
                        this.CompressFiles(output);                        
                        this.CreateSummaryFile();
                        var fileInfo = new FileInfo(this.ZipFilePath);
                        // The size is stored in KB, rounded up; for example, 1500 bytes gives 2.
                        size = Convert.ToInt64(Math.Ceiling(fileInfo.Length / 1024.0));
                        }

                    GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:OnComplete", 1,
                        "Export completed. Updating download id [{0}] with status {1} and path {2} ",
                        this.exportInput.downloadGUID, allOutputCreated, this.ZipFilePath);

                    dmDownload dm = new dmDownload();
                    // The status is recorded on failure as well, with size 0 and whatever
                    // ZipFilePath holds.
                    dm.UpdateDownload(this.exportInput.downloadGUID, this.ZipFilePath, size, allOutputCreated);

                }
            }
            catch (Exception ex)
            {
                // Errors here are logged and not rethrown, so ExportStream still returns the
                // stream.
                GlobalInitializer.getLogger().logException("SolrExportCriteria:OnComplete", ex);
            }
        }

        public void CompressFiles(List<string> mergedFile)
        {
            LogUtil.getLogger().DebugLvl("CompressFiles", 2,
                "Zipping export results and summary from directory [{0}] into {1} ",
                this.exportInput.downloadPath, "SearchResults.7z");

            this.ZipFilePath = Path.Combine(this.exportInput.downloadPath, "SearchResults.7z");
            // The archive always has the fixed name SearchResults.7z inside the download folder.
            ZipUtil.CreateZip(mergedFile.ToArray(), this.ZipFilePath, CompressionLevel.Fast, CompressionMethod.Default, overwrite: false, appendTozip: false);
        }

        protected virtual string GetSummaryInfo()
        {            
            // Returns "None" when no summary info was collected.
            if (this.exportInput.summaryInfo == null)
            {
                return "None";
            }

            StringBuilder sb = new StringBuilder();

            TimeZoneInfo clientTimeZoneObj = TimeZoneInfo.FindSystemTimeZoneById(
                        TimezoneUtil.GetDotNetTimezoneId(this.exportInput.summaryInfo.timezoneId));

            DateTime currentTime = DateTime.Now;

            // The current time is converted to UTC and then to the client zone.
            currentTime = TimeZoneInfo.ConvertTime(currentTime.ToUniversalTime(), TimeZoneInfo.Utc,
                    clientTimeZoneObj);

            // Time is shown as abbreviated weekday, day, month and 12-hour time with AM/PM,
            // followed by the zone id.
            sb.AppendLine(string.Format("Created by user\t\t:\t{0} on {1} ({2})",
                this.exportInput.summaryInfo.userName,
                currentTime.ToString("ddd, dd MMM, hh:mm:ss tt"),
                this.exportInput.summaryInfo.timezoneId
                ));

            // The keyword line is always written and is left blank when there is no keyword.
            sb.AppendLine("Search keyword\t\t:\t" + this.exportInput.summaryInfo.keyword);

            if (!string.IsNullOrEmpty(this.exportInput.summaryInfo.appliedFilters))
            {
                sb.AppendLine("Applied Filters\t\t:\t" + this.exportInput.summaryInfo.appliedFilters);
            }
            if(!string.IsNullOrEmpty(this.exportInput.summaryInfo.clients))
            {
                sb.AppendLine("Client(s) selected\t:\t" + this.exportInput.summaryInfo.clients);
            }

            return sb.ToString();
        }

        /// <summary>
        /// True only when a download GUID is set; subclasses may turn it off.
        /// </summary>
        protected virtual bool IsSummaryFileNeeded
        {
            get
            {
                if (string.IsNullOrEmpty(this.exportInput.downloadGUID))
                {
                    //CSV report export
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Called after CompressFiles so the summary can be added to the existing archive; errors
        /// are only logged.
        /// </summary>
        protected void CreateSummaryFile()
        {
            try
            {
                if (!IsSummaryFileNeeded)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder(GetSummaryInfo());
                // The result count comes from exportStream, so this must run after ExportStream.
                sb.AppendLine(GetTotalResultCountSummaryString());

                string summaryFile = Path.Combine(exportInput.downloadPath, "ExportSummary.txt");

                File.WriteAllText(summaryFile, sb.ToString());

                //Add summary into zip
                if (CVFile.Exists(ZipFilePath))
                {
                    // appendTozip adds the summary to the archive created by CompressFiles.
                    ZipUtil.CreateZip(new string[] { summaryFile }, ZipFilePath, CompressionLevel.Fast,
                        CompressionMethod.Default, overwrite: false, appendTozip: true);
                }
                GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:CreateSummaryFile", 5,
                    "Summary File written at {0} and added to zip file {1}", summaryFile, this.ZipFilePath);

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrExportCriteria:CreateSummaryFile", 2, "Error in creating summary file {0}",
                    e.Message);
            }
        }

        public virtual string GetTotalResultCountSummaryString()
        {
            return string.Format("Total results\t\t:\t{0}", exportStream.TotalRecordsRead);
        }

        /// <summary>
        /// Chooses the writer from outputType: CSV for CSV reports, JSON for JSON and DB output.
        /// Any other type throws with code 1001.
        /// </summary>
        protected virtual ReportWriter CreateFinalWriter() 
        {
            ReportWriter writer = null;
            if (this.exportInput.outputType == CVExportSearchWriter.CVExportReport_csv)
            {
                csvWriter csvw = new csvWriter(this.exportInput.downloadPath, this.GetReportName());
                if (this.exportInput.displayFieldNames != null)
                {
                    // Headers are already prepared by the Export(SearchClient) method, send them as-is ( no sanitization needed..)
                    csvw.Headers = string.Join(",", exportInput.displayFieldNames);
                }
                // The excluded indexes include any sort column appended in Initialize.
                csvw.ExcludeColumns = this.exportInput.excludeFieldsIndex != null ? this.exportInput.excludeFieldsIndex.ToArray() : null;
                csvw.TransformFields = true;

                writer = csvw;
            }
            else if (this.exportInput.outputType == CVExportSearchWriter.CVExportReport_json ||
                this.exportInput.outputType == CVExportSearchWriter.CVExportDB)
            {
                writer = new jsonWriter(this.exportInput.downloadPath, this.GetReportName());
            }
            else
            {
                throw new CustomException(1001, String.Format("Unsupported outputType [{0}]", this.exportInput.outputType));
            }
            // This is read later by Export (SearchClient) method;  CSV is limited to 3 GB 
            // while other formats (e.g. JSON) are unlimited for now..
            writer.MaxLines = this.exportInput.streamedMode ? -1 : ExportConstants.MaxCsvLines;
            // Value conversion is applied only when the input asks for transformed fields.
            writer.ConvertFields = this.exportInput.transformFields;
            return writer;
        }


        #endregion
    }

}
