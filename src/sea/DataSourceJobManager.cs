/*
 * Builds job-manager requests for data-source analytics work, such as crawls, immediate and
 * scheduled analytics jobs, job lists and operations on a single job, and submits most of them as
 * XML, turning error replies into CustomException. Task creation always ends in CreateTask, which
 * encodes the request and hands it to CreateTaskHelper to submit and decode. Job listing runs
 * GetJobsList, then GetJobListRequest, then GetJobListResponse, and errors caught in the last
 * surface as error entries that GetJobsList rethrows. PerformJobOperation builds, sends and checks
 * its request itself. All members are static and the class keeps no state, so calls need no set
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMMsgMsg;
using JobManagerDataContract;
using CvEntitiesMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebDB.CommServ;
using CVCommon;
using com.pelvevel.biz.common;
using CreateTaskReq = TMMsgMsg.CreateTaskReq;
using CreateTaskResp = TMMsgMsg.CreateTaskResp;
using GenericResp = JobManagerDataContract.GenericResp;
using Error = JobManagerDataContract.Error;
namespace com.pelvevel.biz.sea
{
    using DataType = TMMsgMsg.DataType;
    public class DataSourceJobManager
    {
        /// <summary>
        /// Returns null when jobIds is null and neither id is positive, and logs why. GetJobsList
        /// turns that null into an exception.
        /// </summary>
        private static JobListRequest GetJobListRequest(int clientId, int subclientid, JobListCategory category, int limit, List<int> jobIds = null)
        {
            JobListRequest jobListRequest = null;
            List<EJobType> jobtypes = new List<EJobType>();

            // Each category maps to job types: ACTIVE gives restore and sdrDataReadJob, DATAAGING
            // gives data aging only, and EITHER gives all three. Any other category leaves the
            // type list empty.
            switch (category)
            {
                case JobListCategory.ACTIVE:
                    jobtypes.Add(EJobType.RESTORE);
                    jobtypes.Add(EJobType.sdrDataReadJob);
                    break;
                case JobListCategory.DATAAGING:
                    jobtypes.Add(EJobType.DATAAGING);
                    break;
                case JobListCategory.EITHER:
                    jobtypes.Add(EJobType.DATAAGING);
                    jobtypes.Add(EJobType.RESTORE);
                    jobtypes.Add(EJobType.sdrDataReadJob);
                    break;
            }

            CvEntitiesDataContract.GenericEntity subClientEntity = null;

            // The subclient wins when both ids are positive. For example, clientId 5 with
            // subclientid 12 gives a SUBCLIENT entity with only subclientId 12 set, and the client
            // id is not carried over.
            if (subclientid > 0)
            {
                subClientEntity = new CvEntitiesDataContract.GenericEntity()
                {
                    _type_ = CvEntitiesDataContract.EntityType.SUBCLIENT,
                    subclientId = subclientid
                };

            }
            else if (clientId > 0)
            {
                 subClientEntity = new CvEntitiesDataContract.GenericEntity()
                    {
                        _type_ = CvEntitiesDataContract.EntityType.CLIENT,
                        clientId = clientId
                    };

            }

            // A non-null jobIds list is enough even with no entity. An empty list also counts,
            // because only null is tested.
            if (jobIds != null || subClientEntity != null)
            {
                // The setting is read as days and converted to seconds. The default of 90 gives 90
                // * 24 * 60 * 60 = 7,776,000.
                int jobsInLastXDays = DM2WebDB.dmSetting.GetSettingIntValue("JobsInLastXDays", 90) * 24 * 60 * 60;

                // ACTIVE passes a lookup time of 0, while other categories look back the
                // configured number of seconds. Paging always starts at offset 0, sorts by jobId
                // descending so the highest ids come first, and returns at most limit rows.
                jobListRequest = new JobListRequest()
                {
                    category = category,
                    scope = JobListScope.ALL_CELLS,
                    jobFilter = new JobFilter()
                    {
                        completedJobLookupTime = (category == JobListCategory.ACTIVE ? 0 : jobsInLastXDays),
                        entity = subClientEntity,
                        jobTypeList = jobtypes,
                        jobId = jobIds  //Assigning null in case of no jobIds
                    },
                    pagingConfig = new PagingConfig()
                    {
                        offset = 0,
                        limit = limit,
                        sortField = "jobId",
                        sortDirection = SortDir.ORDER_BY_DESCENDING
                    }
                };
            }
            else
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DataSourceJobManager:GetJobListRequest", 1, "Neither JobId nor client/subclient specified. Cannot form joblistrequest");
            }

            return jobListRequest;
        }

        /// <summary>
        /// Only builds the request and does not submit it; the caller passes it to CreateTask. It
        /// is an immediate FULL crawl for one data source on one access node, owned by userId.
        /// </summary>
        public static TMMsgMsg.CreateTaskReq GetDAToolkitCrawlReq(int userId, int accessNodeClientId, int datasourceId, int indexServerClientId)
        {
            TMMsgMsg.CreateTaskReq createTaskReq = new TMMsgMsg.CreateTaskReq();

            // Setup DB processing information
            createTaskReq.processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
            {
                formatFlags = new CvEntitiesMsg.PIOutputFormatFlags()
                {
                    ignoreUnknownTags = true,
                    skipIdToNameConversion = true
                },
                user = new CvEntitiesMsg.UserEntity() { userId = userId }
            };

            // Setup create task request to invoke the crawl job
            createTaskReq.taskInfo = new TMMsgMsg.TaskInfo
            {
                task = new TMMsgMsg.Task
                {
                    ownerId = (uint)userId,
                    policyType = TMMsgMsg.PolicyType.POLICY_TYPE_UNKNOWN,
                    taskType = TMMsgMsg.TaskType.IMMEDIATE,
                    initiatedFrom = TMMsgMsg.InitFromType.COMMCELL
                },

                subTasks = new List<TMMsgMsg.SubTaskInfo>
                {
                    new TMMsgMsg.SubTaskInfo
                    {

                        // The single subtask is a ROOT subtask sent with an ADD operation, which
                        // the crawl needs for the task to carry its options.
                        subTaskOperation   =  TModifyOperationType.ADD,

                        subTask = new TMMsgMsg.SubTask
                        {
                           subTaskType     = TMMsgMsg.SubTaskType.ROOT,
                           operationType   = TMMsgMsg.TaskOperationType.O_CLOUD_ANALYTICS,
                        },

                        options = new TMMsgMsg.JobOption
                        {
                            adminOpts = new TMMsgMsg.AdminOption
                            {
                                contentIndexingOption    = new TMMsgMsg.ContentIndexingOption
                                {
                                    idaType       = TMMsgMsg.DataType.FILESYSTEM,
                                    onlineCrawlJob = true,
                                    crawlType     = TMMsgMsg.CrawlType.FULL,
                                    indexServer   = new CvEntitiesMsg.ClientEntity { clientId = indexServerClientId },
                                    clients = new List<CvEntitiesMsg.ClientEntity>
                                    {
                                        new CvEntitiesMsg.ClientEntity
                                        {
                                            // The same access node id is set here and again in
                                            // analyticsDataCrawlOptions.accessNodes, and
                                            // dataSourceId is likewise set in both option blocks.
                                            clientId = accessNodeClientId
                                        }
                                    },
                                    dataSourceId   = datasourceId,
                                },
                                analyticsRequestOption = new TMMsgMsg.AnalyticsRequestOption
                                {
                                    opType = TMMsgMsg.AnalyticsRequestOperationType.CREATE,
                                    analyticsDataCrawlOptions = new TMMsgMsg.AnalyticsDataCrawlOption
                                    {
                                        dataSourceId = datasourceId,
                                        accessNodes = new List<CvEntitiesMsg.ClientEntity>
                                        {
                                            new CvEntitiesMsg.ClientEntity
                                            {
                                                clientId = accessNodeClientId
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            return createTaskReq;
        }

        /// <summary>
        /// Builds an immediate analytics task tied to one client/subclient association. backupLevel
        /// is always INCREMENTAL; a full run is requested by setting reanalyze, so incremental =
        /// false gives reanalyze = true. Unlike GetDAToolkitCrawlReq, it sets no
        /// processing-instruction info.
        /// </summary>
        private static TMMsgMsg.CreateTaskReq GetStartJobReq(int userId, int clientId,  string clientName,  int indexServerClientId,  int subclientId,  bool incremental,  int datasourceId, bool subClientBasedAnalytics)
        {
            GenericEntity subclientAssociation = new GenericEntity()
            {
                clientId = clientId,
                subclientId = subclientId,
            };

            TMMsgMsg.TaskInfo taskInfo = new TMMsgMsg.TaskInfo()
            {
                associations = new List<GenericEntity>()
                {
                    subclientAssociation
                },
                subTasks = new List<SubTaskInfo>()
                {
                    new SubTaskInfo()
                    {
                        // The subtask name is clientName plus a suffix. For example, "fs1" becomes
                        // "fs1_Analytics_Schedule".
                        subTask = new TMMsgMsg.SubTask()
                        {
                            operationType = TaskOperationType.O_CLOUD_ANALYTICS,
                            subTaskName = clientName + "_Analytics_Schedule",
                            subTaskType = SubTaskType.ROOT
                        },
                        options = new TMMsgMsg.JobOption()
                        {
                            backupOpts = new BackupOption()
                            {
                                backupLevel = BackupLevel.INCREMENTAL
                            },
                            adminOpts = new AdminOption()
                            {
                                contentIndexingOption = new ContentIndexingOption()
                                {
                                    onlineCrawlJob = true,
                                    reanalyze = !incremental,
                                    fileAnalytics = false,
                                    idaType = DataType.FILESYSTEM,
                                    subClientBasedAnalytics = subClientBasedAnalytics,
                                    indexServer = new  ClientEntity()
                                    {
                                        clientId = indexServerClientId
                                    },
                                    clients = new List<ClientEntity>()
                                    {
                                       new ClientEntity()
                                       {
                                           // The client entry copies its fields from the
                                           // association built above, so the crawl targets the
                                           // associated client id.
                                           clientId = subclientAssociation.clientId,
                                           clientName = subclientAssociation.clientName
                                       }
                                    },
                                    dataSourceId = datasourceId
                                }
                            }
                        }
                    }
                },
                task = new TMMsgMsg.Task()
                {
                    ownerId = (uint)userId,
                    taskType = TaskType.IMMEDIATE,
                    policyType = PolicyType.POLICY_TYPE_UNKNOWN
                }
            };

            return new TMMsgMsg.CreateTaskReq()
            {
                taskInfo = taskInfo
            };
        }
        
        /// <summary>
        /// Reuses the start request with subClientBasedAnalytics forced to true, then converts it
        /// to a scheduled task. When pattern is null the request stays IMMEDIATE, so ScheduleJob
        /// then starts the job at once.
        /// </summary>
        private static TMMsgMsg.CreateTaskReq GetScheduleJobRequest(int userId, int clientId,  string clientName,  int indexServerClientId,  int subclientId, Pattern pattern,  bool incremental, int datasourceId)
        {
            TMMsgMsg.CreateTaskReq createTaskReq = GetStartJobReq(userId, clientId, clientName, indexServerClientId, subclientId, incremental, datasourceId, true);

            // Each link is checked before writing, because the pattern goes onto the first subtask
            // and the type change goes onto the task.
            if (pattern != null && createTaskReq != null && createTaskReq.taskInfo != null && createTaskReq.taskInfo.task != null &&
                createTaskReq.taskInfo.subTasks != null && createTaskReq.taskInfo.subTasks.Count > 0)
            {
                createTaskReq.taskInfo.task.taskType = TaskType.SCHEDULED;
                createTaskReq.taskInfo.subTasks[0].pattern = pattern;
            }

            return createTaskReq;
        }

        /// <summary>
        /// Wraps a single job id and the requested operation. PerformJobOperation then places this
        /// inside a multi-cell request.
        /// </summary>
        private static PerformJobOperationReq GetJobOperationReq(int jobId, JobOperation jobOperation)
        {
            return new PerformJobOperationReq
            {
                jobs = new List<JobSummary>
                {
                    new JobSummary
                    {
                        jobId = jobId
                    }
                },
                operationType = jobOperation,
            };
        }

        /// <summary>
        /// Only the first error of the first response is reported; later entries are ignored. The
        /// caller's errorCode replaces the response's own code, and only the message is kept.
        /// </summary>
        private static void ThrowExceptionOnError(List<GenericResp> errors, int errorCode)
        {
            if (errors != null && errors.Any() && errors[0].errList != null && errors[0].errList.Any())
            {
                throw new CustomException(errorCode,  errors[0].errList[0].errLogMessage);
            }
        }

        /// <summary>
        /// Both conditions must hold: a positive code with an empty or null message does not throw.
        /// </summary>
        private static void ThrowExceptionOnError(Error err, int errorCode)
        {
            if (err != null && err.errorCode > 0 && !string.IsNullOrEmpty(err.errLogMessage))
            {
                throw new CustomException(errorCode,  err.errLogMessage);
            }
        }

        /// <summary>
        /// Looks only at the first entry. It throws on a positive code even when the message is
        /// null.
        /// </summary>
        private static void ThrowExceptionOnError(List<JobError> errList, int errorCode)
        {
            if (errList != null && errList.Any() && errList[0].error != null && errList[0].error.errorCode > 0)
            {
                throw new CustomException(errorCode, errList[0].error.errLogMessage);
            }
        }

        /// <summary>
        /// Encodes the typed request to XML and delegates all submission and response handling to
        /// CreateTaskHelper.
        /// </summary>
        internal static CreateTaskResp CreateTask(int userId, int clientId, CreateTaskReq createTaskReq)
        {
            string xmlstr = XmlManagedMsg.XMLEncoder.encode(createTaskReq);
            return CreateTaskHelper(userId, clientId, xmlstr);
        }

        /// <summary>
        /// Submits the XML with the SEA_CREATE_TASK_REQ command. A positive return value throws
        /// CSSCMD_CREATETASK_ERROR. A GenericResp reply with a positive code throws
        /// CSSCMD_CANNOT_FORM_SOURCE_ERROR. Any other outcome must yield a CreateTaskResp, in
        /// either the message or the data-contract form, or CSSCMD_CREATETASK_ERROR is thrown.
        /// </summary>
        internal static CreateTaskResp CreateTaskHelper(int userId, int clientId, string createTaskReqXML)
        {
            CreateTaskResp createTaskResp = null;
            DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            string errorMessage = "";
            int retValue = 0;

            // The request XML is logged at level 1, but only when level-10 logging is enabled.
            if (logger.IsLOG_10)
            {
                logger.DebugLvl("DataSourceJobManager:CreateTask",	1, createTaskReqXML); 
            }

            // The string is passed by ref and, from here on, holds the reply XML, which the
            // decoding and the later log line read.
            retValue = XMLHandler.HandleXMLReq((uint)userId, 0, (uint) SR_SEA_CmdID.SEA_CREATE_TASK_REQ, ref  createTaskReqXML,			ref errorMessage);

            if (retValue > 0)
            {
                //	ERROR - XML Failed
                logger.DebugLvl("DataSourceJobManager:CreateTask", 1,
                    "Failed to create task for client {0} with error {1}:[{2}]", clientId, retValue, errorMessage);

                throw new DM2WebLib.CustomException(CvErrorCodes.CSSCMD_CREATETASK_ERROR, errorMessage);
            }

            // An empty or whitespace reply becomes null, falls through every type test and ends in
            // the null-response exception below.
            object returnObject = string.IsNullOrWhiteSpace(createTaskReqXML)	? null	: XmlManagedMsg.XMLDecoder.ReadXml(createTaskReqXML, null);

            // A GenericResp with errorCode 0 does not throw here. It leaves createTaskResp null,
            // so the null check below still throws.
            if (returnObject is TMMsgMsg.GenericResp)
            {
                TMMsgMsg.GenericResp resp = (TMMsgMsg.GenericResp)returnObject;
                if (resp.errorCode > 0)
                {
                    throw new CustomException(CvErrorCodes.CSSCMD_CANNOT_FORM_SOURCE_ERROR, resp.errorMessage);
                }
            }
            else if (returnObject is TMMsgMsg.CreateTaskResp)
            {
                createTaskResp = (TMMsgMsg.CreateTaskResp) returnObject;
            }
            else if (returnObject is TMMsgDataContract.CreateTaskResp)
            {
                // The data-contract response is converted to the message type so that callers
                // always receive TMMsgMsg.CreateTaskResp. A failed conversion leaves the result
                // null and leads to the exception below.
                object actual = global::com.pelvevel.biz.common.GenericConverter.Convert(returnObject, typeof(TMMsgDataContract.CreateTaskResp), typeof(TMMsgMsg.CreateTaskResp));
                if (actual != null && actual is TMMsgMsg.CreateTaskResp)
                {
                    createTaskResp = (TMMsgMsg.CreateTaskResp) actual;
                }
            }

            if (createTaskResp == null)
            {
                throw new CustomException(CvErrorCodes.CSSCMD_CREATETASK_ERROR,  "Null createtask response returned from JM");
            }

            if (logger.IsLOG_10)
            {
                // Because the ref argument was overwritten, this logs the reply XML, not the
                // request.
                logger.DebugLvl("DataSourceJobManager:CreateTask", 10, createTaskReqXML);
            }
            
            return createTaskResp;
        }

        /// <summary>
        /// Defaults to the EITHER category and 10 jobs. Throws 10635 when no request could be
        /// formed. Errors recorded in the response, including those caught in GetJobListResponse,
        /// are also rethrown as 10635.
        /// </summary>
        public static JobListResponse GetJobsList(int userId, int clientId, int subclientid, List<int> jobIds = null, JobListCategory category = JobListCategory.EITHER, int limit = 10)
        {
            JobListResponse jobListResponse = null;

            using (new TimerLog(DM2WebLib.Utils.LogUtil.getLogger(),
                              "DataSourceJobMananger:GetJobsList",
                              2,
                              "Retrieving Jobs List"))
            {
                JobListRequest jobListRequest = GetJobListRequest(clientId, subclientid, category, limit, jobIds);

                if (jobListRequest != null)
                {
                    // This encoding is only for debug output; GetJobListResponse encodes the
                    // request again with XMLHelper.
                    string strXML = XmlManagedMsg.XMLEncoder.encode(jobListRequest);
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DataSourceJobMananger:GetJobsList", 10, strXML);

                    jobListResponse = GetJobListResponse(jobListRequest, clientId, userId);
                }
            }

            if (jobListResponse == null)
            {
                // GetJobListResponse always returns an object, so this is reached only when
                // GetJobListRequest returned null.
                throw new CustomException(10635, "Null joblist response returned from JM");
            }

            if (DM2WebLib.Utils.LogUtil.getLogger().IsLOG_10)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DataSourceJobMananger:GetJobsList", 10, XmlManagedMsg.XMLEncoder.encode(jobListResponse));
            }

            ThrowExceptionOnError(jobListResponse.errors, 10635);

            return jobListResponse;
        }


        /// <summary>
        /// Fetches the job summary through the eDiscovery database layer and decodes it into a new
        /// response object. Every exception, including an empty reply, is caught and recorded as
        /// one GenericResp error with code 1003 and the exception message. The returned object is
        /// therefore never null.
        /// </summary>
        public static JobListResponse GetJobListResponse(JobListRequest jobListReq, int clientId, int userId)
        {
            string className = "DataSourceJobManager : GetJobListResponse";
            JobListResponse jobListResponse = new JobListResponse();
            Error error = new Error();
            try
            {
                string jobListReqXml = DM2WebLib.XMLHelper.encode(jobListReq);
                string strXMLFromJobMgr = new dbEdiscovery().GetRunningJobSummary(userId, jobListReqXml);
                if (string.IsNullOrEmpty(strXMLFromJobMgr))
                {
                    throw new Exception(string.Format("No response for the job, client Id: {0}", clientId));
                }
                // Decodes into the response object created above, so any fields the reply omits
                // keep their default values.
                XmlManagedMsg.XMLDecoder.ReadXml(strXMLFromJobMgr, jobListResponse);

            }
            catch (Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(className, 1, "Error returned while getting job list summary for client {0}", clientId);
                DM2WebLib.Utils.LogUtil.getLogger().logException(className, e);
                error.errorCode = 1003;
                error.errLogMessage = e.Message;
            }

            // errorCode is set only in the catch block, so a positive value means the fetch or the
            // decode failed.
            if (error.errorCode > 0)
            {
                List<Error> errs = new List<Error>();
                errs.Add(error);

                GenericResp resp = new GenericResp();
                resp.errList = errs;

                List<GenericResp> respErrs = new List<GenericResp>();
                respErrs.Add(resp);

                jobListResponse.errors = respErrs;
            }

            return jobListResponse;
        }

        /// <summary>
        /// Same as the full overload with datasourceId 0.
        /// </summary>
        public static CreateTaskResp ScheduleJob(int userId, int clientId,  string clientName,  int indexServerClientId,  int subclientid, Pattern pattern,  bool incremental)
        {
            return ScheduleJob(userId, clientId, clientName, indexServerClientId, subclientid, pattern, incremental, 0);
        }
        /// <summary>
        /// Builds the scheduled request and submits it through CreateTask. A null pattern yields an
        /// immediate job.
        /// </summary>
        public static CreateTaskResp ScheduleJob(int userId, int clientId,  string clientName,  int indexServerClientId,  int subclientid, Pattern pattern,  bool incremental, int datasourceId)
        {
            using (new TimerLog(DM2WebLib.Utils.LogUtil.getLogger(),
                              "DataSourceJobMananger:StartJob",
                              2,  "Scheduling Job"))
            {
                CreateTaskReq createTaskReq = GetScheduleJobRequest(userId, clientId, clientName, indexServerClientId, subclientid, pattern, incremental, datasourceId);
                return CreateTask(userId, clientId, createTaskReq);
            }
        }

        /// <summary>
        /// Same as the full overload with datasourceId 0. subClientBasedAnalytics is passed by name
        /// so it does not bind to the datasourceId position.
        /// </summary>
        public static CreateTaskResp StartJob(int userId, int clientId, string clientName, int indexServerClientId, int subclientId, bool incremental, bool subClientBasedAnalytics = true)
        {
            return StartJob(userId, clientId, clientName, indexServerClientId, subclientId, incremental, 0, subClientBasedAnalytics: subClientBasedAnalytics);
        }
        /// <summary>
        /// Builds the immediate analytics request and submits it through CreateTask, which throws
        /// on any failure.
        /// </summary>
        public static CreateTaskResp StartJob(int userId, int clientId, string clientName, int indexServerClientId, int subclientId, bool incremental, int datasourceId, bool subClientBasedAnalytics = true)
        {
            using (new TimerLog(DM2WebLib.Utils.LogUtil.getLogger(), "DataSourceJobMananger:StartJob", 2, "Starting Job"))
            {
                CreateTaskReq createTaskReq = GetStartJobReq(userId, clientId, clientName, indexServerClientId, subclientId, incremental, datasourceId, subClientBasedAnalytics: subClientBasedAnalytics);
                return CreateTask(userId, clientId, createTaskReq);
            }
        }

        /// <summary>
        /// Sends one job operation inside a multi-cell request whose jobType is set to DATAAGING
        /// and whose message is DM_CREATE_TABLE_SERVICE, using the SEA_PERFORM_MULTICELL_JOBOP_REQ
        /// command. A transport failure, a top-level error or a per-job error all throw
        /// CSSCMD_PERFJOBOP_ERROR.
        /// </summary>
        public static void PerformJobOperation(int userId, int jobId, JobOperation jobOperation)
        {
            using (new TimerLog(DM2WebLib.Utils.LogUtil.getLogger(),
                              "DataSourceJobMananger:PerformJobOperation",
                              2,
                              "Performing JobOperation"))
            {
                string errorMessage = "";
                int retValue = 0;
                PerformJobOperationReq perJobOpReq = GetJobOperationReq(jobId, jobOperation);

                string strXml = XmlManagedMsg.XMLEncoder.encode(new PerformMultiCellJobOpReq()
                {
                    jobOpReq = perJobOpReq,
                    jobType = EJobType.DATAAGING,
                    message = MessageType.DM_CREATE_TABLE_SERVICE,
                    operationDescription = ""
                });

                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DataSourceJobMananger:PerformJobOperation", 10, strXml);

                // strXml is passed by ref and holds the reply XML after this call.
                retValue = XMLHandler.HandleXMLReq((uint)userId, 0, (uint) SR_SEA_CmdID.SEA_PERFORM_MULTICELL_JOBOP_REQ, ref strXml, ref errorMessage);

                if (retValue > 0)
                {
                    //	ERROR - XML Failed
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DataSourceJobMananger:PerformJobOperation", 1,
                        "Failed to perform operation [{0}] on job {1} with error {2}:[{3}]",
                        jobOperation, jobId, retValue, errorMessage);

                    throw new CustomException(CvErrorCodes.CSSCMD_PERFJOBOP_ERROR, errorMessage);
                }

                PerformMultiCellJobOpResp performMulitCellJobOpResp = new PerformMultiCellJobOpResp();
                // Decodes the reply held in strXml into the response object created on the line
                // above.
                XmlManagedMsg.XMLDecoder.ReadXml(strXml, performMulitCellJobOpResp);

                if (performMulitCellJobOpResp == null)
                {
                    throw new CustomException(CvErrorCodes.CSSCMD_PERFJOBOP_ERROR, "Null PerformJobOperation response returned from JM");
                }

                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DataSourceJobMananger:PerformJobOperation", 10, strXml);

                // The top-level error is checked before the per-job list, so a failed request
                // reports its own message first.
                ThrowExceptionOnError(performMulitCellJobOpResp.error, CvErrorCodes.CSSCMD_PERFJOBOP_ERROR);
                ThrowExceptionOnError(performMulitCellJobOpResp.errList, CvErrorCodes.CSSCMD_PERFJOBOP_ERROR);
            }
        }

        /// <summary>
        /// Returns the start-job request without submitting it, with datasourceId 0 and
        /// subclient-based analytics on.
        /// </summary>
        internal static CreateTaskReq GetJobConfigDetails(int userId, int clientId, string clientName, int indexServerClientId, int subclientId, bool incremental)
        {
            return GetStartJobReq(userId, clientId, clientName, indexServerClientId, subclientId, incremental, 0, true);
        }
    }
}
