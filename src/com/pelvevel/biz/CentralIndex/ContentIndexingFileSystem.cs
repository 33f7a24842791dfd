/*
 * Indexes file-system items keyed by CONTENTID and deletes each downloaded file during cleanup.
 * Updates go to the index through Criteria with the second flag set to true. GetTaskDelegates
 * connects download, text generation and insert tasks over bounded blocking collections. Which
 * tasks it creates depends on whether a partition is supplied and whether only metadata is pushed.
 */
using AppMsg;
using NameValueMaps = AppMsg.NameValueMaps;
using System;
using com.pelvevel.biz.search;
using IndexingMsg;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DM2ContentIndexingMsg;
using LongPath = DM2WebLib.LongPath;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class ContentIndexingFileSystem : ContentIndexingEdge
    {
        public ContentIndexingFileSystem(int subclientId)
        {
            this.subclientId = subclientId;
        }

        public override string GetIndexingKey()
        {
            return "CONTENTID";
        }

        public override string GetRelativePreviewPath(SearchTextReq req)
        {
            return string.Empty;
        }

        protected override bool CompressPreview(SearchTextReq req)
        {
            return true;
        }

        public override void CleanUp(SearchTextReq req, bool isErroneous)
        {
            // PreserveFile runs before the delete, so the file still exists when it is preserved.
            const string methodName = nameof(IndexBasedCI) + ":" + nameof(CleanUp);
            try
            {
                PreserveFile(req, isErroneous);
                //Deleting the original file downloaded from Backup             
                try
                {
                    LongPath.LongPathFile.Delete(req.ItemPath);
                    IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Debug, indexRequest.jobId, "Deleted file[{0}]", req.ItemPath);
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged at debug level, so cleanup carries on; the
                    // outer catch logs any other error, and CleanUp never throws.
                    IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Debug,indexRequest.jobId, "Non-fatal error while deleting file[{0}] Exception [{1}]",
                         req.ItemPath, ex.Message);
                }
            }
            catch (Exception ex)
            {         
                IndexLogger.Logger.logException(methodName,ex);
            }
        }

        public override void UpdateItemInIndex(CVCentralIndexItemReq request)
        {
            const string methodName = nameof(ContentIndexingFileSystem) + ":" + nameof(UpdateItemInIndex);
            IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Debug, indexRequest.jobId,
                "calling  UpdateIndex to update the entry in the index server.");
            // The second flag is passed as true here, while the email and NoBackup overrides pass
            // false.
            Criteria.InsertNewItems(request, true, false , extraParams);
        }
        public override void AddOtherIndexFields(ref NameValueMaps properties)
        {
        }

        public override Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input)
        {
            // The direct cast throws InvalidCastException for any non-null input that is not a
            // GResultItem.
            var eachPartition = (GResultItem)input;
            var factory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
            var taskList = new List<Task>();
            var backup = new BlockingCollection<SearchTextReq>(BufferSize);
            if (eachPartition == null && this.pushMetaDataOnly)
            {
                // With no partition and metadata-only pushing, a single insert task reads the
                // caller-filled collection directly.
                taskList.Add(factory.StartNew(() => InsertTextTask(backup)));
            }
            else
            {
                var err = new BlockingCollection<SearchTextReq>(BufferSize);
                if (eachPartition != null)
                {
                    // With a partition, DownloadTask fills the first collection itself; otherwise
                    // the caller fills it.
                    taskList.Add(factory.StartNew(() => DownloadTask(backup, eachPartition)));
                }

                taskList.Add(factory.StartNew(() => TextGeneratorTask(err, backup)));
                taskList.Add(factory.StartNew(() => InsertTextTask(err)));
            }

            // No collection is returned when a partition is given, because the download task is
            // then its only producer.
            return Tuple.Create(taskList, eachPartition != null ? null : backup);
        }
    }
}
