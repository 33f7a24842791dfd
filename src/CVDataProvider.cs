/*
 * Collects data rows from two sources into one blocking queue for a consumer to drain. Rows from a
 * SQL stored-procedure reader are read one by one and tagged SQL. Each queued message is turned
 * into a single row by the subclass's ConvertQsrMsgToDataRow and tagged Other.
 * SqlDataPipeline.DoCrawl is the consumer: it runs executeSP, calls processDataRowFromReader, then
 * completes the queue and posts rows in batches, choosing the post path from DataProviderType.
 * DataSrcQsrMsgProvider supplies the message-to-row mapping and returns no reader from executeSP.
 */
using CommonClientMsg;
using DM2WebLib.Utils;
using DM2WebLib.Utils.database;
using MessagingUtility;
using MessagingUtility.Queue;
using System;
using System.Collections.Concurrent;
using System.Data;

#pragma warning disable CS1591

namespace com.pelvevel.biz
{
    namespace com.pelvevel.biz.sea
    {
        /// <summary>
        /// Tags where a queued row came from: processDataRowFromReader uses SQL and processMsg uses
        /// Other.
        /// </summary>
        public enum DataQueryType
        {
            SQL,
            Mongo,
            Query ,
            Other
        }

        /// <summary>
        /// SqlDataPipeline.DoCrawl posts Agent batches through POSTDataString and other kinds
        /// through its own JSON post that carries the user and data source ids.
        /// </summary>
        public enum DataProviderType
        {
            Agent = 0,
            CommCell = 1
        }

        /// <summary>
        /// Queue item that pairs a row with the tag of its source.
        /// </summary>
        public class SqlDataRow
        {
            public DataRow dataRow { get; set; }
            public DataQueryType dataQueryType { get; set; }
        }

        public abstract class BaseDataProvider
        {
            /// <summary>
            /// Hand-off between the producers (processDataRowFromReader, processMsg) and the
            /// consumer in SqlDataPipeline. Once CompleteAdding has been called, any further Add
            /// throws InvalidOperationException, so messages must be queued before the pipeline
            /// completes the queue.
            /// </summary>
            public BlockingCollection<SqlDataRow> sqlDataRowQueue { get; set; } 
                = new BlockingCollection<SqlDataRow>();

            /// <summary>
            /// Returns the reader that SqlDataPipeline.GetSqlReader passes on to
            /// processDataRowFromReader; DataSrcQsrMsgProvider returns null here.
            /// </summary>
            public abstract CvSqlDataReader executeSP(string dbConnStr);

            public DataProviderType DataProviderType { get; set; } = DataProviderType.Agent;
            /// <summary>
            /// Passed with UserId to the non-Agent post in SqlDataPipeline; it stays at
            /// common.ProcessConstants.INITIALIZED_INT until a caller sets it.
            /// </summary>
            public int DataSourceId { get; set; } = common.ProcessConstants.INITIALIZED_INT;

            /// <summary>
            /// Logs the procedure name, then builds a reader bound to the given connection string
            /// and initializes it with the procedure name and log prefix. The connection string is
            /// set before initialize is called.
            /// </summary>
            public CvSqlDataReader OpenCvSqlDataReader(
                string procName,
                string errorLoggingPrefix,
                string dbConnStr)
            {
                LogUtil.getLogger().DebugLvl(errorLoggingPrefix, EvDebugLvl.INFO_LVL_2, $"Before calling ARCHIVE MGR StoredProcedure [{procName}]");

                CvSqlDataReader sqlDr = new CvSqlDataReader();
                sqlDr.dbConnectionString = dbConnStr;
                sqlDr.initialize(procName, errorLoggingPrefix);
                return sqlDr;
            }

            /// <summary>
            /// Creates a new PostDataHandler on each call. In DoCrawl, isLastPost is true only for
            /// the final batch an Agent provider sends.
            /// </summary>
            public bool POSTDataString(string data, string contentType, bool isLastPost)
            {
                return new PostDataHandler().POST(data, contentType, isLastPost);
            }

            /// <summary>
            /// Blocks the calling thread until getDataRow returns null, queuing every row in reader
            /// order; the reader must not be null.
            /// </summary>
            public void processDataRowFromReader(CvSqlDataReader reader)
            {
                DataRow dataRow;
                while ((dataRow = reader.getDataRow()) != null)
                {
                    sqlDataRowQueue.Add(new SqlDataRow() { dataRow = dataRow, dataQueryType = DataQueryType.SQL });
                }
            }

            /// <summary>
            /// Casts the body to QsrMsgBody, so any other body type throws InvalidCastException
            /// before anything is queued. The result is always true when no exception occurs.
            /// </summary>
            public bool processMsg(Message msg)
            {
                sqlDataRowQueue.Add(new SqlDataRow() { dataRow = ConvertQsrMsgToDataRow((QsrMsgBody)msg.msgBody), dataQueryType = DataQueryType.Other });
                return true;
            }
            /// <summary>
            /// Maps one message body to exactly one row; the row's shape is up to the subclass.
            /// </summary>
            public abstract DataRow ConvertQsrMsgToDataRow(QsrMsgBody msgBody);
        }

        #region Qsr Msg Provider

        /// <summary>
        /// Message-only provider: its rows arrive through processMsg rather than from a stored
        /// procedure.
        /// </summary>
        public class DataSrcQsrMsgProvider : BaseDataProvider
        {
            /// <summary>
            /// The kind defaults to Agent, so DoCrawl sends batches through POSTDataString unless
            /// CommCell is passed.
            /// </summary>
            public DataSrcQsrMsgProvider(DataProviderType type = DataProviderType.Agent)
            {
                DataProviderType = type;
            }

            /// <summary>
            /// No stored procedure backs this provider, so there is no reader to return.
            /// </summary>
            public override CvSqlDataReader executeSP(string dbConnStr) { return null; }

            //pass value to SP FsaBackupEntityDiscoveryAssoc
            public override DataRow ConvertQsrMsgToDataRow(QsrMsgBody qsrMsgBody)
            {
                // Unwraps the JSON document and reads it as a DataSourceBlb. The message must
                // carry that contract, because dsBlb is read below without a null check.
                JsonMsgDocument blb = (JsonMsgDocument)qsrMsgBody.getmessage();
                var dsBlb =
                    blb.getjsonmessagefromdatacontract() as dmBlb.DataSourceBlb;

                // Builds a one-row table used only for this call. Its columns are added without a
                // type, so each holds strings. Rows.Add is positional, so every case below passes
                // its values in this column order: time, operation flag, displayName,
                // relativePath, isContainer, an empty ismetadataonly, aclEnabled, access type and
                // uniquifier.
                DataTable dt = new DataTable();
                dt.Columns.Add("creationtime");
                dt.Columns.Add("Flags");
                dt.Columns.Add("changes");
                dt.Columns.Add("name");
                dt.Columns.Add("iscontainer");
                dt.Columns.Add("ismetadataonly");
                dt.Columns.Add("classificationflags");
                dt.Columns.Add("existflags");
                dt.Columns.Add("distinguishedname");

                // Every row produced here has existflags set to Active.
                string accessType = "Active";

                // Each case chooses the operation flag. entities[0] is read in every branch, so
                // the message must hold at least one entity.
                switch (dsBlb.werrType)
                {
                    case MessageMetaData.QSR_MSG_CREATE_ENTITY:
                        dt.Rows.Add(
                                        qsrMsgBody.time,
                                        MessageMetaData.ADD,
                                        dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                                        dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                                        dsBlb.dataSourceEntity.entities[0].isContainer,
                                        "",
                                        dsBlb.dataSourceEntity.entities[0].aclEnabled,
                                        accessType,
                                        dsBlb.dataSourceEntity.entities[0].uniquifier
                                    );
                        break;
                    // A file missed during full sync is queued as ADD, the same as a create.
                    case MessageMetaData.QSR_MSG_FULL_SYNC_MISSED_FILE:
                        dt.Rows.Add(
                            qsrMsgBody.time,
                            MessageMetaData.ADD,
                            dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                            dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                            dsBlb.dataSourceEntity.entities[0].isContainer,
                            "",
                            dsBlb.dataSourceEntity.entities[0].aclEnabled,
                            accessType,
                            dsBlb.dataSourceEntity.entities[0].uniquifier
                            );
                        break;
                    case MessageMetaData.QSR_MSG_DELETE_ENTITY:
                        dt.Rows.Add(
                            qsrMsgBody.time,
                            MessageMetaData.DELETE,
                            dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                            dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                            dsBlb.dataSourceEntity.entities[0].isContainer,
                            "",
                            dsBlb.dataSourceEntity.entities[0].aclEnabled,
                            accessType,
                            dsBlb.dataSourceEntity.entities[0].uniquifier
                            );
                        break;
                    case MessageMetaData.QSR_MSG_RENAME_ENTITY:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.RENAME,
                        dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                        dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                        dsBlb.dataSourceEntity.entities[0].isContainer,
                        "",
                        dsBlb.dataSourceEntity.entities[0].aclEnabled,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    case MessageMetaData.QSR_MSG_ACL_MODIFIED:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.ACL_MODIFY,
                        dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                        dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                        dsBlb.dataSourceEntity.entities[0].isContainer,
                        "",
                        dsBlb.dataSourceEntity.entities[0].aclEnabled,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    // Rows for SID resolve carry no entity details: changes and name are empty,
                    // iscontainer is null and classificationflags is true. Only the uniquifier
                    // comes from the entity.
                    case MessageMetaData.QSR_MSG_AD_SID_RESOLVE:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.ADSID_RESOLVE,
                        "", /* changes */
                        "", /* name */
                        null,
                        "",
                        true,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    // Same shape as the SID-resolve row, with the ACL_MERGER flag.
                    case MessageMetaData.QSR_MSG_ACL_MERGER:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.ACL_MERGER,
                        "", /* changes */
                        "", /* name */
                        null,
                        "",
                        true,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    case MessageMetaData.QSR_MSG_OWNER_ACL_MODIFIED:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.OWNER_ACL_MODIFY,
                        dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                        dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                        dsBlb.dataSourceEntity.entities[0].isContainer,
                        "",
                        dsBlb.dataSourceEntity.entities[0].aclEnabled,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    case MessageMetaData.QSR_MSG_AD_USER_FLAT_ACL_UPDATE:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.AD_USER_FLAT_ACL_UPDATE,
                        dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                        dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                        dsBlb.dataSourceEntity.entities[0].isContainer,
                        "",
                        dsBlb.dataSourceEntity.entities[0].aclEnabled,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    case MessageMetaData.QSR_MSG_AZURE_USER_SID_RESOLVE:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.AZURE_USER_SID_RESOLVE,
                        dsBlb.dataSourceEntity.entities[0].displayName, /* changes */
                        dsBlb.dataSourceEntity.entities[0].relativePath, /* name */
                        dsBlb.dataSourceEntity.entities[0].isContainer,
                        "",
                        dsBlb.dataSourceEntity.entities[0].aclEnabled,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                    // An unrecognized message type still yields a row, flagged NON_CHANGES and
                    // shaped like the SID-resolve row.
                    default:
                        dt.Rows.Add(
                        qsrMsgBody.time,
                        MessageMetaData.NON_CHANGES,
                        "", /* changes */
                        "", /* name */
                        null,
                        "",
                        true,
                        accessType,
                        dsBlb.dataSourceEntity.entities[0].uniquifier
                        );
                        break;
                }

                // Exactly one row was added above, so index 0 is that row; it stays attached to
                // the local table.
                return dt.Rows[0];
            }
        }
        #endregion Qsr Msg Provider Implementation
    }
}
#pragma warning restore CS1591
