/*
 * Moves rows from a data provider to an indexing endpoint using one producer task and one consumer
 * task that share the provider's blocking queue. The producer reads the stored-procedure reader
 * into the queue and completes the queue even when reading fails. The consumer gathers rows into
 * batches of DataBatchSize and posts each batch as JSON, through the provider for Agent providers
 * and through POSTDataArray for the others. DoCrawl waits for both tasks and returns whether every
 * Agent post succeeded.
 */
using System;
using DM2WebLib.Utils;
using System.Diagnostics;

namespace com.pelvevel.biz.com.pelvevel.biz.sea
{
    using global::com.pelvevel.biz.common;
    using DM2WebDB;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DataProviderType = DataProviderTypeEnum;

    public class SqlDataPipeline
    {
        private int _dataBatchSize = 100;
        /// <summary>
        /// Defaults to the CommServ database connection string, read when the pipeline is created.
        /// </summary>
        private string _dbConnStr = DM2WebLib.dmConf.GetCommServDBConnectionString();

        public int UserId { get; set; }

        public string DBConnectionString
        {
            get { return _dbConnStr; }
            set { _dbConnStr = value; }
        }

        /// <summary>
        /// A value of zero or less never matches the full-batch check, so all rows go out in one
        /// final post.
        /// </summary>
        public int DataBatchSize
        {
            get { return _dataBatchSize; }
            set { _dataBatchSize = value; }
        }

        public CvSqlDataReader GetSqlReader(BaseDataProvider sqlDataProvider)
        {
            return sqlDataProvider.executeSP(DBConnectionString);
        }

        /// <summary>
        /// Zero rows produce no post at all and still return true. Non-Agent posts don't change the
        /// result; they throw on failure instead.
        /// </summary>
        public bool DoCrawl(BaseDataProvider sqlDataProvider)
        {
            bool success = true; int itemListCount = 0;
            var stopwatch = Stopwatch.StartNew();

            var producer = new TaskFactory().StartNew(() =>
            {
                try
                {
                    sqlDataProvider.processDataRowFromReader(GetSqlReader(sqlDataProvider));
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().logException("SqlDataPipeline::doCrawl", e);
                    throw new Exception("Unable to access SQL data reader.", e);
                }
                finally
                {
                    // Completing the queue in finally lets the consumer's IsCompleted loop end
                    // even when reading fails.
                    sqlDataProvider.sqlDataRowQueue.CompleteAdding();
                }
            });

            var consumer = new TaskFactory().StartNew(() =>
            {
                using (new TimerLog(LogUtil.getLogger(), "SqlDataPipeline::doCrawl", EvDebugLvl.INFO_LVL_2, $" Indexing data "))            
                {
                    try
                    {
                        var dataList = new List<dynamic>();

                        // IsCompleted becomes true only after CompleteAdding has been called and
                        // the queue is empty, so every row queued before completion is taken.
                        while (sqlDataProvider.sqlDataRowQueue.IsCompleted == false)
                        {
                            SqlDataRow sdr = null;
                            sqlDataProvider.sqlDataRowQueue.TryTake(out sdr);
                            if (sdr == null)
                                continue;

                            // Counts are checked exactly, so each full batch is posted once the
                            // next row arrives. For example, 250 rows with size 100 give
                            // posts of 100, 100 and then 50 below.
                            if (dataList.Count() > 0 && dataList.Count() == DataBatchSize)
                            {
                                itemListCount += DataBatchSize;

                                if (sqlDataProvider.DataProviderType == DataProviderType.Agent)
                                {
                                    // A full batch posted here always has a row after it, so it is
                                    // never the last post.
                                    success &= sqlDataProvider.POSTDataString(
                                        JsonConvert.SerializeObject(dataList),
                                        "application/json",
                                        false);
                                }
                                else
                                {
                                    POSTDataArray(UserId, sqlDataProvider.DataSourceId, dataList);
                                }

                                // Start a new set to POST
                                dataList.Clear();
                            }

                            // Get data from provider
                            dataList.Add(sdr.dataRow);
                        }

                        // Post the rest
                        if (sqlDataProvider.sqlDataRowQueue.IsCompleted == true && dataList.Count() > 0)
                        {
                            itemListCount += dataList.Count();
                            if (sqlDataProvider.DataProviderType == DataProviderType.Agent)
                            {
                                // The last-post flag is true here, because this branch runs only
                                // after the queue is completed. For example, with 200 rows and
                                // size 100, the first 100 go out when row 101 arrives, and the
                                // other 100 go out here marked as last.
                                success &= sqlDataProvider.POSTDataString(
                                    JsonConvert.SerializeObject(dataList),
                                    "application/json",
                                    sqlDataProvider.sqlDataRowQueue.IsCompleted);
                            }
                            else
                            {
                                POSTDataArray(UserId, sqlDataProvider.DataSourceId, dataList);
                            }
                            dataList.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.getLogger().Error("SqlDataPipeline::doCrawl", "Failed to process error:{0}", e.Message);
                        throw new Exception("Unable to index data from SQL data reader.", e);
                    }
                }
            });

            // Wait rethrows a task's failure inside an AggregateException, so a producer failure
            // surfaces here before the consumer is awaited.
            producer.Wait();
            consumer.Wait();

            stopwatch.Stop();
            if (success == true)
            {
                // Whole seconds only: 2,500 ms is logged as 2.
                long elapsedTimeInSeconds = stopwatch.ElapsedMilliseconds / 1000;
                LogUtil.getLogger().Error("SqlDataPipeline::doCrawl", "Total time taken to perform crawl operation : {0} Number of items imported : {1}", elapsedTimeInSeconds, itemListCount);
            }

            return success;
        }

        /// <summary>
        /// Returns null without posting for a null or empty list. Otherwise it serializes the rows,
        /// posts them with the user and data source ids, and logs the JSON. Failures are logged and
        /// rethrown wrapped.
        /// </summary>
        global::com.pelvevel.biz.sea.DCubeDataContract.PostDataResp POSTDataArray(int userId, int dataSourceId, List<dynamic> data)
        {
            global::com.pelvevel.biz.sea.DCubeDataContract.PostDataResp resp = null;
            try
            {
                if (data != null && data.Count() != 0)
                {
                    string jsonData = JsonConvert.SerializeObject(data);

                    global::com.pelvevel.biz.sea.PostDataHandler pdh = new global::com.pelvevel.biz.sea.PostDataHandler();
                    resp = pdh.PostJSONData(
                                userId,
                                dataSourceId,
                                jsonData,
                                null);

                    LogUtil.getLogger().DebugLvl("SqlDataPipeline::POSTDataArray", EvDebugLvl.INFO_LVL_2, "POST Data {0}", jsonData);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("SqlDataPipeline::POSTDataArray", e);
                throw new Exception("Unable to index data from SQL data reader.", e);
            }
            return resp;
        }
    }
}
