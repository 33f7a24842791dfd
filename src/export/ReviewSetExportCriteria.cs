/*
 * Exports review set search results through the statistics handler and adds a separate CSV of user
 * comments. Initialize first runs the base setup, then registers converters that map client ids to
 * client names and tag GUIDs to tag names. When the ExportComments setting is on, it also opens an
 * appending "comments" file in the download folder and hands its writer to the export input. After
 * the query, OnQueryComplete calls ExportComments. That method closes the file, reads it back in
 * batches and looks up each item's comments in the review set's container. It writes them to
 * "Comments" CSV files and adds those files to the output list passed to OnComplete. Comment times
 * are shown in the client time zone, and no summary file is produced.
 */
using Pelvevel.InfoRetrieval;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DM2WebLib.Utils;
using CvDotNetCoreStub;
using DM2WebLib;
using DM2WebDB;
using DM2ContentIndexingMsg;
using AppMsg;
using static DM2WebLib.ValueConverter;
using com.pelvevel.biz.search;
using com.pelvevel.biz.helper.tag;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.userComment;
using com.pelvevel.biz.export.format.edrm11;

namespace com.pelvevel.biz.export
{
    public class ReviewSetExportCriteria : SolrExportCriteria
    {

        private StreamWriter commentsWriterfile;
        private string commentsFile;
        private string containerGuid;
        private string clientTimeZoneId;

        /// <summary>
        /// Review set exports never get ExportSummary.txt, even with a download GUID, so
        /// CreateSummaryFile returns at once.
        /// </summary>
        protected override bool IsSummaryFileNeeded
        {
            get
            {
                return false;
            }
        }

        public ReviewSetExportCriteria(ExportResultsInput expInput) : base(expInput) { }

        protected override void Initialize()
        {
            const string methodName = "ReviewSetExportCriteria:Initialize";
            // The base step must run first: it creates downloadPath and convertFields and may set
            // summaryInfo.timezoneId, which the end of this method reads.
            base.Initialize();

            ReviewSetSearchImpl.PreProcessSearchRequest(this.searchRequest);

            Dictionary<int, string> clientIdToClientName = new Dictionary<int, string>();


            dmClient client = new dmClient();
            System.Data.DataRowCollection clients = client.GetAllClients().Rows;
            foreach(System.Data.DataRow row in clients)
            {
                var columns = dmClient.Columns.CLIENT_ID;
                // int.Parse throws on a non-numeric id, and Add throws on a duplicate id; either
                // exception ends Initialize.
                int clientid = int.Parse(row[columns.ToString()].ToString());
                columns = dmClient.Columns.CLIENT_NAME;
                string clientName = row[columns.ToString()].ToString();
                clientIdToClientName.Add(clientid, clientName);
            }

            if (exportInput.convertFields == null)
            {
                exportInput.convertFields = new Dictionary<string, ValueConverterInput>();
            }
            // CLIENTID column values are turned into client names using the map built above.
            exportInput.convertFields["CLIENTID"] = new ValueConverterInput
            {
                convert = ValueConverter.ConvertToClientName,
                converterInput = clientIdToClientName
            };

            //Get tag details
            Dictionary<string, string> tagGuidToTagName = new Dictionary<string, string>();

            TagHelper tagHelper = new TagHelper();

            // Tags are fetched for the requesting user, so searchRequest.userInformation must not
            // be null here.
            GetTagsResp tagsResp = tagHelper.GetTagsFromUserInfo(searchRequest.userInformation.userGuid);

            bool tagsRetrieved = false;
            if(tagsResp != null)
            {
                // A response that carries any error entry is treated as a failed retrieval, and no
                // tags are mapped.
                if(tagsResp.errList == null || !tagsResp.errList.Any())
                {
                    if (tagsResp.containerTags != null && tagsResp.containerTags.Any())
                    {
                        foreach (ContainerTags containerTag in tagsResp.containerTags)
                        {
                            if (containerTag.tags != null && containerTag.tags.Count > 0)
                            {
                                foreach (Tag tag in containerTag.tags)
                                {
                                    string tagGuid = tag.id;
                                    string tagName = tag.fullName;
                                    // Add throws if the same tag id appears in two containers, and
                                    // the exception ends Initialize.
                                    tagGuidToTagName.Add(tagGuid, tagName);
                                }
                            }
                        }
                        // Set when at least one container came back, even if none of them held
                        // tags.
                        tagsRetrieved = true;
                    }
                }
            }

            // A failure is only logged; the TAGGUID converter below is still registered, with an
            // empty map.
            if (!tagsRetrieved)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1,
                        "Retrieval of tag got failed");
            }

            exportInput.convertFields["TAGGUID"] = new ValueConverterInput
            {
                convert = ValueConverter.ConvertToTagName,
                converterInput = tagGuidToTagName
            };

            // Comment export is prepared here and finished in ExportComments, which checks the
            // same setting again.
            if (dmConf.GetGenericBoolValWithCache("ExportComments", true))
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 2,
                    "export of comments is enabled");
                commentsFile = Path.Combine(exportInput.downloadPath, "comments");
                // The file is opened for appending and stays open until ExportComments closes it.
                // The base step recreates the download folder, so the file starts out empty.
                commentsWriterfile = new StreamWriter(commentsFile, true);
                // The writer is shared through the export input. ExportComments expects each line
                // to hold turboGuid, commcell number, file id, file offset and document id,
                // separated by commas.
                exportInput.commentsWriterfile = commentsWriterfile;

                int reviewsetId = ReviewSetSearchImpl.GetReviewsetId(searchRequest);

                //get container guid of this reviewset
                dmContainer container = new dmContainer();
                // writeComments passes this container GUID to the comment lookup.
                containerGuid = container.getContainerGuid(reviewsetId);
            }

            //review set summary needs to be in respective time zone
            //since we use client timezone, review summary will also be in client timezone
            //internal default will use client time zone, we dont have admin console case  
            this.clientTimeZoneId = exportInput.summaryInfo.timezoneId;
        }

        /// <summary>
        /// Always returns Statistics instead of the base choice among Export, Paging and
        /// TopSearchDocs.
        /// </summary>
        protected override ExportType GetExportHandlerType()
        {
            // explicitly supporting review set results exporting only in CSV format, single node
            return ExportType.Statistics;
        }

        public override string GetReportName()
        {
            // Fixed name, so the exportName supplied by the caller is not used for review set
            // reports.
            return "ReviewSetReport";
        }

        /// <summary>
        /// Turns the raw comments file into "Comments" CSV files and returns their paths. It
        /// returns an empty list when the setting is off or when any exception occurs, and the
        /// exception is only logged.
        /// </summary>
        private List<string> ExportComments()
        {
            const string methodName = "ReviewSetExportCriteria:ExportComments";

            List<string> commentFilePath = new List<string>();
            try
            {
                if (dmConf.GetGenericBoolValWithCache("ExportComments", true))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2,
                        "Started exporting comments");
                    // Closing flushes buffered lines, so the reader below sees every line; this
                    // must happen before the same file is opened for reading.
                    commentsWriterfile.Close();
                    csvWriter commentWriter = new csvWriter(exportInput.downloadPath, "Comments");
                    // Output is split across files at MaxCsvLines, so WrittenFiles can hold more
                    // than one path.
                    commentWriter.MaxLines = ExportConstants.MaxCsvLines;

                    List<String> headers = new List<string> { "Document ID", 
                        "Comment", "CommentModifiedTime", "ModifiedUserName" };
                    // These headers match the four values that writeComments writes for each
                    // comment.
                    commentWriter.Headers = string.Join(",", headers);

                    List<string> itemInfo = new List<string>();
                    int count = 0;
                    using (StreamReader reader = new StreamReader(commentsFile))
                    {
                        string line;
                        while((line = reader.ReadLine()) != null)
                        {
                            itemInfo.Add(string.Format("{0}", line));
                            count++;
                            // count resets only after it passes 100, so each full batch holds 101
                            // lines. For example, 250 lines are sent in batches of 101, 101 and
                            // 48.
                            if(count > 100)
                            {
                                writeComments(itemInfo, commentWriter);
                                count = 0;
                                itemInfo = new List<string>();
                            }
                        }
                        // Sends the last partial batch. An empty file produces no writeComments
                        // call.
                        if(count != 0)
                        {
                            this.writeComments(itemInfo, commentWriter);
                        }
                        reader.Close();
                    }
                    commentWriter.Close();
                    // The raw file is removed only when the delete-file setting is on; the CSV
                    // paths are read afterwards either way.
                    if (dmConf.isDeleteFile() && File.Exists(commentsFile))
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 2, "Deleting the comments file {0}",
                          commentsFile);
                        File.Delete(commentsFile);
                        
                    }
                    commentFilePath = commentWriter.WrittenFiles;
                }
            }
            catch(Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }

            return commentFilePath;
        }

        /// <summary>
        /// Parses a batch of lines into result items and fetches the comments for all of them in
        /// one call. It then writes one CSV row per comment. Any exception is logged and skips the
        /// rest of this batch, while rows from earlier batches stay written.
        /// </summary>
        private void writeComments(List<string> itemInfo, csvWriter sw)
        {
            const string methodName = "ReviewSetExportCriteria:writeComments";
            var debug = GlobalInitializer.getLogger();
            try
            {
                GResultItems rSetItems = new GResultItems { resultItem = new List<GResultItem>() };
                foreach (var line in itemInfo)
                {
                    debug.DebugLvl(methodName, 20, "Parsing data: [{0}]", line);
                    // A plain comma split. Each line needs at least five fields; a shorter line
                    // throws and aborts the whole batch through the catch.
                    string[] columnValues = line.Split(",".ToCharArray());
                    int commcellNum = 0;
                    Int64 filId = 0;
                    Int64 fileOffset = 0;
                    // TryParse leaves 0 for a value that cannot be parsed, instead of failing the
                    // line.
                    int.TryParse(columnValues[1], out commcellNum);
                    Int64.TryParse(columnValues[2], out filId);
                    Int64.TryParse(columnValues[3], out fileOffset);

                    rSetItems.resultItem.Add(new GResultItem
                    {
                        turboGuid = columnValues[0],
                        commcellNo = commcellNum,
                        aFileId = filId,
                        aFileOffset = fileOffset,
                        documentId = columnValues[4]
                    });

                }
                //Get list of documents comments
                UserComment userCommentObj = new UserComment();
                var comments = userCommentObj.GetUserCommentsOfItems(
                    containerGuid,
                    rSetItems
                    );

                foreach(var commentData in comments)
                {
                    
                    string comment = commentData.comment;
                    // Embedded quotes are doubled for CSV, so say "hi" becomes say ""hi"".
                    if (comment.Contains("\""))
                    {
                        comment = comment.Replace("\"","\"\"");
                    }

                    // The field is wrapped in quotes when it has a comma or line feed after its
                    // first character, or contains the platform newline.
                    if(comment.IndexOfAny(",\n".ToCharArray()) > 0 || 
                        comment.Contains(Environment.NewLine)) {
                        // A value that already starts and ends with a quote is not wrapped again;
                        // for example, a,b becomes "a,b".
                        if(!comment.StartsWith("\"") || !comment.EndsWith("\"")) {
                            comment = "\"" + comment + "\"";
                        }
                    }

                    // The parsed value is treated as UTC by the conversion below.
                    DateTime time = Convert.ToDateTime(commentData.lastModifiedTime);
                    
                    // The time zone is looked up once per comment; an unknown id throws and aborts
                    // the batch.
                    TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(
                        TimezoneUtil.GetDotNetTimezoneId(this.clientTimeZoneId));

                    // The result is written as month/day/year with a 24-hour clock.
                    string lastModifiedTime = CvTimeZoneInfo.ConvertTimeFromUtc(time,timeZoneInfo).ToString("MM/dd/yyyy HH:mm:ss");

                    // The document id and user name are written without quoting.
                    sw.WriteLine(string.Format("{0},{1},{2},{3}",
                        commentData.documentId,
                        comment,
                        lastModifiedTime,
                        commentData.lastModifiedUserName
                        ));

                }

            }
            catch (Exception e)
            {
                debug.logException(methodName, e);
            }
        }

        /// <summary>
        /// Comments are exported and their files added before OnComplete runs. Unlike the base
        /// version, this override calls OnComplete even in streamed mode.
        /// </summary>
        protected override void OnQueryComplete(List<string> output)
        {
            List<string> commentFilePath = this.ExportComments();
            bool isCommentWritten = commentFilePath != null && commentFilePath.Any();
            if (isCommentWritten)
            {
                // This builds a new list, so the caller's OutputFiles list is left unchanged.
                output = output.Concat(commentFilePath).ToList();
            }

            // When a download GUID is set, OnComplete zips this list, so the comment CSVs are
            // already in the archive before the deletion below.
            OnComplete(output);
            // Only the comment CSVs are deleted here; the main result files are not touched.
            if (dmConf.isDeleteFile())
            {
                if (isCommentWritten)
                {
                    foreach (string filePath in commentFilePath)
                    {
                        if (CVFile.Exists(filePath))
                        {
                            LogUtil.getLogger().DebugLvl("ReviewSetExportCriteria:OnQueryComplete", 4,
                                "Deleting the file {0}", filePath);
                            CVFile.Delete(filePath);
                        }
                    }
                }
            }
        }
    }
}
