/*
 * Builds, submits and reads scheduled workflow tasks through an application-manager XML interface.
 * A URL callback is formatted into workflow input and handed to ScheduleWorkflow. ScheduleWorkflow
 * asks GetSchedule whether a nonzero task id exists, to choose between a create and a modify
 * request. It then builds the request through CreateWorkflowTask, CreateWorkflowSubTask and
 * CreateSchedulePattern, sends it, and writes the returned id back through the ref parameter.
 * ConvertPatternToScheduleOptions and FillScheduleDetails work the other way, turning a stored
 * pattern back into schedule options. Delete, disable and enable each go through
 * performTaskOperation as one batch request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CvEntitiesMsg;
using GenericResp = CVGuiMsg.GenericResp;
using DM2ContentIndexingMsg;
using DM2WebDB;
using System.Reflection;
using  com.pelvevel.biz.legacy;
using com.pelvevel.biz.helper.xml;
using TMMsgMsg;
using DM2ContentIndexing;
using System.Diagnostics;

namespace com.pelvevel.biz.helper
{
    public class Scheduler
    {
        /// <summary>
        /// Workflow name used for URL callbacks; CreateWorkflowTask resolves it to client and
        /// workflow ids, so a name with no match makes the schedule fail.
        /// </summary>
        public static string url_workflow_name = "HTTP Callback";
        /// <summary>
        /// Composite format filled by ScheduleURLWorkflow: {0} takes the base URI, {1} the API name
        /// and {2} the id, so base "x", API "y" and id 5 give
        /// &lt;inputs&gt;&lt;Url&gt;x&lt;/Url&gt;&lt;ApiName&gt;y&lt;/ApiName&gt;&lt;Id&gt;5&lt;/Id&gt;&lt;/inputs&gt;.
        /// </summary>
        public static string url_workflow_input = "<inputs><Url>{0}</Url><ApiName>{1}</ApiName><Id>{2}</Id></inputs>";

        /// <summary>
        /// Create and submit a task for scheduling execution of a URL. 
        /// </summary>
        /// <param name="subtaskName">Sub task name.</param>
        /// <param name="schOptions">Schedule options required only for create task.</param>
        /// <param name="user">User entity</param>
        /// <param name="taskId">scheduling task id</param>
        public GenericResp ScheduleURLWorkflow<T>(string baseUri, string subtaskName,
            DM2ScheduleOptions schOptions, string apiName, T workflowInputId, UserEntity user, DM2WebLib.HandleXMLReqInterface appMgrItf,
             ref int taskId)
        {
            // The generic id is formatted through its ToString, so any T is accepted, and every
            // value goes into the XML text exactly as given.
            string workflowInput = string.Format(url_workflow_input, baseUri, apiName, workflowInputId);
            // taskId is passed by reference, so the caller sees the id assigned by the scheduler,
            // or 0 when a given id could not be read and the call failed.
            return ScheduleWorkflow(url_workflow_name, subtaskName, schOptions, workflowInput, user, appMgrItf, ref taskId);
        }

        /// <summary>
        /// Schedule workflow
        /// </summary>
        public GenericResp ScheduleWorkflow(string workflowName, string subtaskName,
            DM2ScheduleOptions schOptions, string workflowInput, UserEntity user, DM2WebLib.HandleXMLReqInterface appMgrInterface,
             ref int taskId)
        {
            // Created up front so that invokeAppMgrApi and the catch block both write their error
            // codes into the same object that is returned.
            GenericResp resp = new GenericResp();

            try
            {
                TMMsgMsg.TagType msgTag = TMMsgMsg.TagType.CREATE_TASK_REQ;
                object req = null;

                // Zero means a new task; any other value is first checked against the server.
                if (taskId == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("ScheduleWorkflow",
                        LogSeverity.Debug, "Scheduling new Task for workflow {0} with subTask {1} and input {2}", workflowName, subtaskName, workflowInput);
                }
                else
                {
                    TMMsgMsg.GetTaskDetailResp getTaskDetailResp = null;
                    //If scheduling new and taskId is persent in db. Get the task details, to suppress the changes
                    //in Schedule Edit GUI
                    if (GetSchedule(taskId, appMgrInterface, out getTaskDetailResp).errorCode == 0 &&
                        getTaskDetailResp != null && getTaskDetailResp.taskInfo != null && getTaskDetailResp.taskInfo.task != null)
                    {
                        // The task was read and has task data, so the request becomes a modify for
                        // the same id.
                        msgTag = TMMsgMsg.TagType.MODIFY_TASK_REQ;
                        GlobalInitializer.getLogger().DebugLvl("ScheduleWorkflow",
                            LogSeverity.Debug, "Modifying Task {0} for workflow {1} with subTask {2} with input {3}", taskId, workflowName, subtaskName, workflowInput);
                    }
                    else
                    {
                        msgTag = TMMsgMsg.TagType.CREATE_TASK_REQ;
                        GlobalInitializer.getLogger().DebugLvl("ScheduleWorkflow",
                            LogSeverity.Debug, "Failed to get Task {0}. Scheduling new Task for workflow {1} with subTask {2} and input {3}",
                            taskId, workflowName, subtaskName, workflowInput);
                        // Resetting to 0 makes CreateWorkflowTask build a CreateTaskReq with no
                        // task id, instead of a ModifyTaskReq for a task that could not be read.
                        taskId = 0;
                    }
                }

                // Null here means the workflow lookup or request building threw; it is turned into
                // an exception below so that the catch sets error 1003.
                req = CreateWorkflowTask(workflowName, subtaskName, schOptions, workflowInput, user, taskId);
                if (req == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("ScheduleWorkflow",
                       LogSeverity.Error, "Failed to create workflow task {0} ", workflowName);
                    throw new Exception(string.Format("Failed to create workflow {0}", workflowName));
                }

                TMMsgMsg.CreateTaskResp resPy = new TMMsgMsg.CreateTaskResp();
                // invokeAppMgrApi fills resp with the call's error code and message; the reply is
                // read as CreateTaskResp for both the create and the modify tag.
                resPy = global::pelvevel.utils.WebUtilities.invokeAppMgrApi<TMMsgMsg.CreateTaskResp>(req, resPy, ref resp, appMgrInterface, (uint)msgTag);

                if (resp.errorCode == 0 && resPy != null)
                {
                    // Only a successful call updates the caller's taskId; on failure it keeps the
                    // value chosen above, either the original id or 0.
                    taskId = resPy.taskId;
                    GlobalInitializer.getLogger().DebugLvl("ScheduleWorkflow",
                        LogSeverity.Info, "Workflow {0} - subTask {1} scheduled successfully with task Id {2} ", workflowName, subtaskName, taskId);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("ScheduleWorkflow",
                        LogSeverity.Error, "Failed to schedule workflow {0} with error {1}-{2}", workflowName, resp.errorCode, resp.errorMessage);
                }
            }
            catch (Exception e)
            {

                GlobalInitializer.getLogger().logException("ScheduleWorkflow", e);

                // 1003 is the code every catch in this class sets, here and in GetSchedule and
                // performTaskOperation.
                resp.errorCode = 1003;
                resp.errorMessage = e.Message;
            }
            return resp;
        }

        /// <summary>
        /// Wraps one local workflow-job subtask whose workflow input travels as workflowJobOptions.
        /// A null schOptions leaves the pattern null, which pairs with the one-time task type
        /// chosen in CreateWorkflowTask. If building throws, the error is logged and null is
        /// returned.
        /// </summary>
        public SubTaskInfo CreateWorkflowSubTask(string name, DM2ScheduleOptions schOptions, string input)
        {
            SubTaskInfo subTask = null;
            try
            {
                subTask = new SubTaskInfo()
                {
                    pattern = (schOptions != null) ? CreateSchedulePattern(schOptions) : null,
                    subTask = new SubTask
                    {
                        subTaskName = name,
                        subTaskType = SubTaskType.SUBTASK_TYPE_LOCAL,
                        operationType = TaskOperationType.EA_WORKFLOW_JOB,
                    },
                    options = new JobOption
                    {
                        workflowJobOptions = input,
                    },
                };
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("CreateTask", e);
            }
            return subTask;
        }

        /// <param name="taskId">non zero taskId indicating modify task</param>
        public Object CreateWorkflowTask(string workflowName, string subtaskName, DM2ScheduleOptions schOptions,
                                            string jobOptions, UserEntity user, int taskId)
        {
            // Stays null if anything below throws, and ScheduleWorkflow treats that as a failure.
            Object req = null;
            try
            {
                int clientId, workflowId;
                dmWorkflow workflow = new dmWorkflow();
                // Resolves the workflow name to its client and workflow ids; a zero in either is
                // treated as a failed lookup, because the task association needs both.
                workflow.GetWorkflowDetails(workflowName, out clientId, out workflowId);
                if (clientId == 0 || workflowId == 0)
                {
                    throw new Exception(string.Format("Failed to get workflow details {0}", workflowName));
                }

                // The single subtask carries both the schedule pattern and the workflow input.
                SubTaskInfo subTask1 = CreateWorkflowSubTask(subtaskName, schOptions, jobOptions);

                // With schOptions null the task is one-time and never disabled; otherwise it is
                // automatic and disabled exactly when schOptions.enabled is false. A taskId of 0
                // leaves the id empty for a create, while a nonzero id names the task to modify.
                TaskInfo tasks = new TaskInfo
                {
                    associations = new List<GenericEntity>()
                    {
                        new GenericEntity()
                        {
                           workflowId = (uint) workflowId,
                           clientId =  clientId,
                        },
                    },
                    subTasks = new List<SubTaskInfo> { subTask1 },
                    task = new TMMsgMsg.Task
                    {
                        ownerId = (uint)user.userId,
                        initiatedFrom = InitFromType.INIT_FROM_WEB,
                        ownerName = user.userName,
                        taskType = (schOptions == null) ? TMMsgMsg.TaskType.TASK_TYPE_ONE_TIME : TMMsgMsg.TaskType.TASK_TYPE_AUTOMATIC,
                        taskId = (uint)taskId,
                        taskFlags = new TMMsgMsg.TaskFlags
                        {
                            disabled = (schOptions != null) ? !schOptions.enabled : false
                        }
                    }
                };

                // The request type depends on taskId alone: 0 gives CreateTaskReq and any other
                // value ModifyTaskReq, which matches the tag ScheduleWorkflow sends.
                if (taskId == 0)
                {
                    req = new CreateTaskReq
                    {
                        taskInfo = tasks,
                    };
                }
                else
                {
                    req = new ModifyTaskReq
                    {
                        taskInfo = tasks,
                    };
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("CreateTask", e);
            }
            return req;
        }

        /// <summary>
        /// converts from TMMsgMsg <code>Pattern</code> to <code> DM2ScheduleOptions </code> 
        /// </summary>
        public DM2ScheduleOptions ConvertPatternToScheduleOptions(Pattern pattern)
        {

            // Pattern times are Unix seconds. Only the hour and minute of each result are kept,
            // because CreateSchedulePattern stores times on the epoch day, so the date part
            // carries nothing.
            DateTime start_time = DM2WebLib.Utilities.getDateTimeFromUnixSeconds(pattern.active_start_time);
            DateTime end_time = DM2WebLib.Utilities.getDateTimeFromUnixSeconds(pattern.active_end_time);

            DM2ScheduleOptions schOptions = new DM2ScheduleOptions
            {
                end_date = pattern.active_end_date,
                start_date = pattern.active_start_date,
                start_time_hour = (uint)start_time.Hour,
                start_time_min = (uint)start_time.Minute,
                end_time_hour = (uint)end_time.Hour,
                end_time_min = (uint)end_time.Minute,
                freq_type = pattern.freq_type,
            };

            // The zone id is matched against the full time-zone list to get its display name; if
            // no zone matches, Find yields null and reading its name throws, which
            // FillScheduleDetails catches.
            DM2ContentIndexingDataContract.DM2TimeZone tz = new dmTimeZone().GetListOfTimeZones().timezones.Find(t => t.tzId == pattern.timeZone.TimeZoneID);
            schOptions.timeZone = tz.timezoneDisplayName;
            schOptions.tzId = pattern.timeZone.TimeZoneID;

            // Only the fields CreateSchedulePattern sets for each frequency are read back; weekly,
            // none and other types need nothing beyond the common fields.
            switch (pattern.freq_type)
            {
                case FreqType.FREQ_DIFFERENT_DAYS_OF_WEEK:
                    schOptions.dayOfTheWeek = global::com.pelvevel.biz.common.utils.ConvertFromDaysToRun(pattern.daysToRun);
                    break;
                case FreqType.FREQ_EVERY_MONTH:
                    schOptions.OnDayNr = (int)pattern.freq_interval;
                    break;
                case FreqType.FREQ_DIFFERENT_WEEK_OF_DAY_AT_MONTH:
                    // Reverses CreateSchedulePattern: freq_interval holds the day of the week and
                    // freq_relative_interval the week number.
                    schOptions.OnDayOfWeek = (int)pattern.freq_interval;
                    schOptions.OnWeekNr = (int)pattern.freq_relative_interval;
                    break;
                case FreqType.FREQ_NONE:
                    break;
                case FreqType.FREQ_EVERY_WEEK:
                    break;
                default:
                    break;
            }

            return schOptions;
        }

        /// <summary>
        /// Turns schedule options into a pattern; an exception is logged and the partly filled
        /// pattern is still returned.
        /// </summary>
        public Pattern CreateSchedulePattern(DM2ScheduleOptions schOptions)
        {
            Pattern pattern = new Pattern();
            try
            {
                {
                    // Without a specified zone the pattern falls back to id 1000 and a fixed
                    // default name.
                    uint tzId = (uint)((schOptions.tzIdFieldSpecified) ? schOptions.tzId : 1000);
                    string tzName = ((schOptions.timeZoneFieldSpecified) ? schOptions.timeZone : "CommCell Time Zone");
                    pattern.timeZone = new CvEntitiesMsg.CVTimeZone()
                    {
                        TimeZoneID = tzId,
                        TimeZoneName = tzName
                    };
                }

                pattern.freq_type = schOptions.freq_type;
                // Dates are copied as they are. The times below are built on the epoch day from
                // hour and minute alone, so ConvertPatternToScheduleOptions can recover them
                // through Hour and Minute.
                pattern.active_start_date = schOptions.start_date;
                // pattern encodes time accordingly to zone                
                pattern.active_start_time = DM2WebLib.Utilities.getUnixTimeFromDateTime(
                    new DateTime(1970, 1, 1, (int)schOptions.start_time_hour, (int)schOptions.start_time_min, 0));

                pattern.active_end_date = schOptions.end_date;
                // pattern encodes time accordingly to zone                            
                pattern.active_end_time = DM2WebLib.Utilities.getUnixTimeFromDateTime(
                    new DateTime(1970, 1, 1, (int)schOptions.end_time_hour, (int)schOptions.end_time_min, 0));
                switch (schOptions.freq_type)
                {
                    // Weekly means once in every week, so the interval and the recurrence are both
                    // 1.
                    case DM2FreqType.FREQ_EVERY_WEEK:
                        pattern.freq_interval = 1;
                        pattern.freq_recurrence_factor = 1;
                        break;
                    // Daily and monthly options share one branch, and freq_type is replaced with
                    // one of two monthly types depending on whether a day number was set.
                    case DM2FreqType.FREQ_DAILY:
                    case DM2FreqType.FREQ_EVERY_MONTH:
                        pattern.freq_recurrence_factor = 1; //on every day                       
                        if (schOptions.OnDayNrFieldSpecified) //value day of the month (1-29)
                        {
                            pattern.freq_type = TMMsgMsg.FreqType.FREQ_EVERY_MONTH;
                            pattern.daysToRun = new DaysToRun()
                            {
                                onDayNumber = (int)schOptions.OnDayNr, //day number of month (1-29)
                            };
                            // freq_interval repeats the day number, so OnDayNr 15 gives
                            // onDayNumber 15 and freq_interval 15; ConvertPatternToScheduleOptions
                            // reads it back from freq_interval.
                            pattern.freq_interval = (uint)schOptions.OnDayNr;
                        }
                        else //value day of the week and week
                        {
                            // Without a day number the options name a weekday within a week of the
                            // month: OnWeekNr 2 and OnDayOfWeek 3 store 3 in freq_interval and 2
                            // in freq_relative_interval, and are also cast to the WeekOfMonth and
                            // Day enums.
                            pattern.freq_type = TMMsgMsg.FreqType.FREQ_DIFFERENT_WEEK_OF_DAY_AT_MONTH;
                            pattern.freq_interval = (uint)schOptions.OnDayOfWeek;
                            pattern.freq_relative_interval = (uint)schOptions.OnWeekNr;
                            pattern.daysToRun = new DaysToRun()
                            {
                                week = (WeekOfMonth)schOptions.OnWeekNr, //[1-last week]
                                day = (Day)schOptions.OnDayOfWeek, // day of the week [0-6]
                            };
                        }
                        break;
                    case DM2FreqType.FREQ_DIFFERENT_DAYS_OF_WEEK:
                        pattern.freq_recurrence_factor = 1; //one every day
                        pattern.daysToRun = global::com.pelvevel.biz.common.utils.ConvertToDaysToRun(schOptions.dayOfTheWeek);
                        // Packs the seven day flags into a bitmask with Sunday as bit 0 through
                        // Saturday as bit 6. Monday and Wednesday set bits 1 and 3, so
                        // freq_interval is 2 + 8 = 10, and all seven days give 127.
                        BitArray ba = new BitArray(new bool[]{ pattern.daysToRun.Sunday, pattern.daysToRun.Monday, pattern.daysToRun.Tuesday,
                                    pattern.daysToRun.Wednesday, pattern.daysToRun.Thursday, pattern.daysToRun.Friday,  pattern.daysToRun.Saturday,
                                });
                        int[] freqInterval = new int[1];
                        // BitArray.CopyTo into an int array fills 32 bits per element, so all
                        // seven bits land in the first element.
                        ba.CopyTo(freqInterval, 0);
                        pattern.freq_interval = (uint)freqInterval[0];
                        break;
                    case DM2FreqType.FREQ_NONE:
                        break;
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("CreateSchedulePattern", e);
            }
            return pattern;
        }

        /// <summary>
        /// Retruns model populated with existing schedule options
        /// </summary>
        public DM2ScheduleOptions FillScheduleDetails(int taskId, DM2WebLib.HandleXMLReqInterface appMgrItf)
        {
            // Stays null unless every part of the task reply is present, so callers must handle a
            // null result.
            DM2ScheduleOptions schOptions = null;
            try
            {
                TMMsgMsg.GetTaskDetailResp taskResp = null;
                if (GetSchedule(taskId, appMgrItf, out taskResp).errorCode == 0 &&
                    taskResp != null && taskResp.taskInfo != null && taskResp.taskInfo.subTasks != null &&
                    taskResp.taskInfo.task != null && taskResp.taskInfo.task.taskFlags != null)
                {
                    // Only the first subtask's pattern is used; an empty subtask list throws here
                    // and is caught, which leaves the result null.
                    schOptions = new Scheduler().ConvertPatternToScheduleOptions(taskResp.taskInfo.subTasks[0].pattern);
                    // The task stores a disabled flag, so the options' enabled value is its
                    // inverse.
                    schOptions.enabled = !taskResp.taskInfo.task.taskFlags.disabled;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("Scheduler:FillScheduleDetails",
                        LogSeverity.Error, "Failed to find task information for taskId {0} ", taskId);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Scheduler:FillScheduleDetails",
                    e);
            }
            return schOptions;
        }

        public GenericResp GetSchedule(int taskId, DM2WebLib.HandleXMLReqInterface appMgrItf, out TMMsgMsg.GetTaskDetailResp taskResp)
        {
            // taskResp is assigned before anything can fail, so callers always get an object back;
            // only the returned errorCode tells them whether it was filled.
            taskResp = new TMMsgMsg.GetTaskDetailResp();
            GenericResp resp = new GenericResp();
            try
            {
                string apiReq = XmlManagedMsg.XMLEncoder.encode(new TMMsgMsg.GetTaskDetailReq { taskId = taskId });
                // The current method's name is passed as the call name together with the
                // get-task-detail tag; errors come back through resp.
                string response = appMgrItf.Invoke(MethodInfo.GetCurrentMethod().Name, apiReq, (uint)TMMsgMsg.TagType.GET_TASK_DETAIL_REQ, ref resp, "");

                if (resp.errorCode == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("GetSchedule",
                        LogSeverity.Info, "Task [{0}] : Succesfully retreived details", taskId);
                    GlobalInitializer.getLogger().DebugLvl("GetSchedule",
                        LogSeverity.Diag4, "Reponse XML {0} ", response);

                    // The reply is decoded into taskResp only on success; if the decoder returns
                    // another type, the as cast makes taskResp null.
                    taskResp = XmlManagedMsg.XMLDecoder.ReadXml(response, taskResp) as TMMsgMsg.GetTaskDetailResp;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("GetSchedule",
                        LogSeverity.Error, "Failed to get task detail [{0}]. {1}", taskId, resp);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("GetSchedule", e);
                resp.errorMessage = e.Message;
                resp.errorCode = 1003;
            }
            return resp;
        }

        public GenericResp DeleteSchedules(List<int>taskIds, DM2WebLib.HandleXMLReqInterface appMgrItf)
        {
            // Delete, disable and enable differ only in the operation type they pass to
            // performTaskOperation.
            return performTaskOperation(TaskOpType.OP_TYPE_DELETE, taskIds, appMgrItf);
        }

        public GenericResp DisableSchedules(List<int> taskIds, DM2WebLib.HandleXMLReqInterface appMgrItf)
        {
            return performTaskOperation(TaskOpType.OP_TYPE_DISABLE, taskIds, appMgrItf);
        }

        public GenericResp EnableSchedules(List<int> taskIds, DM2WebLib.HandleXMLReqInterface appMgrItf)
        {
            return performTaskOperation(TaskOpType.OP_TYPE_ENABLE, taskIds, appMgrItf);
        }

        public GenericResp performTaskOperation(TMMsgMsg.TaskOpType opType, List<int> taskIds, DM2WebLib.HandleXMLReqInterface appMgrItf)
        {
            string mthdName = MethodInfo.GetCurrentMethod().Name;
            GenericResp resp = new GenericResp();
            try
            {
                // A null or empty list sends nothing and returns the new GenericResp unchanged.
                if (taskIds != null && taskIds.Count > 0)
                {
                    TMMsgMsg.TaskOperationReq req = new TMMsgMsg.TaskOperationReq();
                    req.opType = opType;
                    req.taskEntities = new List<CvEntitiesMsg.TaskEntity>();
                    req.taskIds = new List<uint>();
                    // Each id is sent twice, as a TaskEntity and in the unsigned taskIds list, so
                    // both request fields list the same tasks in the same order.
                    foreach (int id in taskIds)
                    {
                        req.taskEntities.Add(new CvEntitiesMsg.TaskEntity { taskId = id });
                        req.taskIds.Add((uint)id);
                    }

                    // Used only for logging: ids 5 and 7 give "5,7".
                    string taskIdsList = string.Join(",", taskIds.ToArray());
                    string apiReq = XmlManagedMsg.XMLEncoder.encode(req);
                    GlobalInitializer.getLogger().DebugLvl(mthdName,
                            LogSeverity.Diag4, "task request: [{0}]", apiReq);
                    // The whole list goes out in one request with the task-operation tag, so
                    // success or failure is reported for the batch, not for each id.
                    string response = appMgrItf.Invoke(mthdName, apiReq, (uint)TMMsgMsg.TagType.TASK_OPERATION_REQ, ref resp, "");

                    if (resp.errorCode == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(mthdName,
                            LogSeverity.Info, "Tasks [{0}] : operation \"{1}\" performed successfully ", taskIdsList, opType.ToString());
                        GlobalInitializer.getLogger().DebugLvl(mthdName,
                            LogSeverity.Diag4, "Reponse XML {0} ", response);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(mthdName,
                            LogSeverity.Error, "Error Reponse XML {0} ", resp);
                        GlobalInitializer.getLogger().DebugLvl(mthdName,
                            LogSeverity.Error, "Failed to perform \"{0}\" on tasks [{1}]. {2}", opType.ToString(), taskIdsList, response);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(mthdName, e);
                resp.errorMessage = e.Message;
                resp.errorCode = 1003;
            }
            return resp;
        }
    }
}
