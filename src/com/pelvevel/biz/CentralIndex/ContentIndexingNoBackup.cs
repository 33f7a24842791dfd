/*
 * Indexes items that carry their properties as item XML, with no download step. Items added to the
 * returned collection pass through ParseCustomPropertiesTask, then text generation, then
 * insertion. ParseCustomPropertiesTask decodes each item's XML, and the action-log parser turns it
 * into name-value attributes. The constructor installs a LiveDataActionLogParser, which a derived
 * class may replace in its own constructor.
 */
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using System;
using com.pelvevel.biz.search;
using IndexingMsg;
using XmlManagedMsg;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class ContentIndexingNoBackup : ContentIndexingFileSystem
    {
        public ContentIndexingNoBackup(int subclientId) : base(subclientId)
        {
            this.actionLogParser = new LiveDataActionLogParser(subclientId);
        }
        
        /// <summary>
        /// This function parses the Custom Properties stored in the item XML
        /// and sets the same on the index item
        /// </summary>
        private void ParseCustomPropertiesTask(BlockingCollection<SearchTextReq> output, BlockingCollection<SearchTextReq> input)
        {
            // Runs as the first stage of the chain, reading the caller-filled collection and
            // feeding text generation.
            const string methodName = nameof(IndexBasedCI) + ":" + nameof(ParseCustomPropertiesTask);
            try
            {
                foreach (var item in input.GetConsumingEnumerable())
                {
                    // Failures are handled per item: an item that throws is logged and not
                    // forwarded, and the loop moves on to the next one.
                    try
                    {
                        //fatal error is checked not to run stuff after any error
                        if (this.FatalErrorOccured)
                        {
                            // After a fatal error the remaining input is cleared and the loop
                            // ends; the finally block still completes the output.
                            IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Information,
                                indexRequest.jobId,
                                "Fatal error occured, skipping remaining items.");
                            ClearBlock(input);
                            break;
                        }
                        var idxItemXML = item.IdxItemXML;
                        // Items with blank XML, or with no parser set, pass through unchanged.
                        if (!string.IsNullOrWhiteSpace(idxItemXML) && this.actionLogParser != null)
                        {
                            item.CustomProperties = item.CustomProperties ?? new NameValueMaps();
                            item.CustomProperties.nameValues = item.CustomProperties.nameValues ?? new System.Collections.Generic.List<NameValueMap>();

                            var nameValues = item.CustomProperties.nameValues;

                            var decoder = new CVXMLDecoder();
                            int op = 1;
                            var obj = decoder.UnserializeObject(idxItemXML);
                            if (obj.GetType() == typeof(IdxItem))
                            {
                                actionLogParser.SetAttributesForAddItem((IdxItem)obj, ref nameValues, ref op, false);
                                // The XML is cleared once its attributes are parsed, so the item
                                // does not carry it further.
                                item.IdxItemXML = string.Empty;
                            }
                            else
                            {
                                // Any other decoded type is logged in encoded form, and the item
                                // is forwarded with its XML intact and no attributes added.
                                var itemString = XMLEncoder.encode(obj);
                                IndexBatchLogger.Logger.DebugLvl(methodName, IndexLogLevel.Information, "read {0} instead of IndexingMsg.IdxItem", itemString);
                            }
                        }
                        output.Add(item);
                    }
                    catch (Exception ex)
                    {
                        IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Information, indexRequest.jobId,
                            "Failed during Parsing custom properties for {0}, error:{1}", item.ItemPath, ex.Message);
                    }
                }
            }
            finally
            {
                // Completing the output lets the text generation stage finish, whether the loop
                // ended normally, broke or threw.
                output.CompleteAdding();
            }
        }

        public override void UpdateItemInIndex(CVCentralIndexItemReq request)
        {
            const string methodName = nameof(ContentIndexingNoBackup) + ":" + nameof(UpdateItemInIndex);
            IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Debug, JobId,
                "calling  InsertNewItems to update the entry in the index server.");
            // Updates go through the main Criteria with the second flag false, unlike the
            // file-system base, which passes true.
            Criteria.InsertNewItems(request, false, false, extraParams);
        }
             
        #region Task Delegates
        public override Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input)
        {
            //set up transfer through blocking collections
            var factory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
            var taskList = new List<Task>();
            var backup = new BlockingCollection<SearchTextReq>(BufferSize);
            var meta = new BlockingCollection<SearchTextReq>(BufferSize);
            var err = new BlockingCollection<SearchTextReq>(BufferSize);

            taskList.Add(factory.StartNew(() => ParseCustomPropertiesTask(meta, backup)));
            taskList.Add(factory.StartNew(() => TextGeneratorTask(err, meta)));
            taskList.Add(factory.StartNew(() => InsertTextTask(err)));

            return Tuple.Create(taskList, backup);
        }
        #endregion
    }
}
