/*
 * Builds and submits a task request that schedules a daily admin job for one inventory datasource.
 * The constructor checks and stores the user, inventory, name and locale.
 * GenerateInventoryDefaultSchedule reads only those fields to fill a scheduled, enabled task owned
 * by the user and associated with the datasource, then hands it to
 * DataSourceJobManager.CreateTask. No field changes after construction.
 */
using System.Collections.Generic;
using com.pelvevel.biz.sea;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Creates the schedule a new inventory gets by default: a daily crawl of the inventory
    /// datasource, owned by the creating user.
    /// </summary>
    public class InventoryDefaultScheduleJobManager
    {
        private int _userId;
        private int _inventoryId;
        private string _inventoryName;
        private int _localeId;

        public InventoryDefaultScheduleJobManager(int userId, int inventoryId, string inventoryName, int localeId)
        {
            // Zero or negative user and inventory ids are rejected while locale zero passes; e.g.
            // localeId -1 throws code 1001 before any field is set. inventoryName is not checked
            // and may be null or empty.
            if (userId <= 0 || inventoryId <= 0 || localeId < 0)
            {
                throw new DM2WebLib.CustomException(1001, "Invalid user / inventory / locale information received");
            }
            _userId = userId;
            _inventoryId = inventoryId;
            _inventoryName = inventoryName;
            _localeId = localeId;
        }

        /// <summary>
        /// Submits the schedule task; the response carries the new task id. Failures throw from
        /// the task creation.
        /// </summary>
        public TMMsgMsg.CreateTaskResp GenerateInventoryDefaultSchedule()
        {
            // Processing instructions carry the locale and the acting user, with flags to ignore
            // unknown tags and skip id-to-name conversion. The task is enabled, scheduled, of data
            // protection policy, started from the web, and owned by the user id cast to uint,
            // which the constructor kept positive.
            TMMsgMsg.CreateTaskReq request = new TMMsgMsg.CreateTaskReq()
            {
                processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                {
                    locale = new CvEntitiesMsg.LocaleEntity() { _type_ = CvEntitiesMsg.EntityType.LOCALE, localeId = _localeId },
                    formatFlags = new CvEntitiesMsg.PIOutputFormatFlags() { ignoreUnknownTags = true, skipIdToNameConversion = true },
                    user = new CvEntitiesMsg.UserEntity() { userId = _userId }
                },
                taskInfo = new TMMsgMsg.TaskInfo()
                {
                    task = new TMMsgMsg.Task()
                    {
                        taskFlags = new TMMsgMsg.TaskFlags() { disabled = false },
                        policyType = TMMsgMsg.PolicyType.DATA_PROTECTION,
                        taskType = TMMsgMsg.TaskType.SCHEDULED,
                        initiatedFrom = TMMsgMsg.InitFromType.INIT_FROM_WEB,
                        ownerId = (uint)_userId
                    },
                    associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity() { _type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE, seaDataSourceId = _inventoryId }
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            // The only subtask is a normal admin job named after the inventory,
                            // sent as a modify operation. Its pattern runs daily with interval and
                            // recurrence factor one in a fixed time zone, and its content indexing
                            // option points at the same datasource id as the association above.
                            subTask = new TMMsgMsg.SubTask()
                            {
                                subTaskName = _inventoryName,
                                subTaskType = TMMsgMsg.SubTaskType.NORMAL,
                                operationType = TMMsgMsg.TaskOperationType.ADMIN_JOB
                            },
                            pattern = new TMMsgMsg.Pattern()
                            {
                                freq_type = TMMsgMsg.FreqType.DAILY,
                                freq_interval = 1,
                                freq_recurrence_factor = 1,
                                timeZone = new CvEntitiesMsg.CVTimeZone() { TimeZoneID = 1000, TimeZoneName = "CommCell Time Zone" }
                            },
                            options = new TMMsgMsg.JobOption()
                            {
                                adminOpts = new TMMsgMsg.AdminOption()
                                {
                                    contentIndexingOption = new TMMsgMsg.ContentIndexingOption() { dataSourceId = _inventoryId }
                                }
                            },
                            subTaskOperation = TMMsgMsg.TModifyOperationType.MODIFY
                        }
                    }
                }
            };
            // Exceptions from CreateTask are not caught here, so they reach the caller.
            return DataSourceJobManager.CreateTask(_userId, 0, request);
        }
    }
}
