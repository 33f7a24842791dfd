/*
 * Serves the administrator side of client commands: listing, reading, adding, updating, deleting,
 * validating, scheduling and running them, with storage done through dmCommand and results
 * returned as DM2ContentIndexingMsg objects. The public admin methods first check the caller's
 * capability with HasCommandRights and report failures as error entries in the response instead of
 * throwing, mapping SqlException to 1005, CommandException to its own code and anything else to
 * 1003. Add, update and run go through ScheduleCommands, which hands the command id to the
 * scheduler under the name "ExecuteCommand". ExecuteCommand records a run, builds one entry per
 * action and pushes the list to clients under a named mutex, while GetCommands lets a client pull
 * its commands flattened against their latest run. The instance field appMgrInterface is set by
 * the admin entry points and read by the private scheduling helpers, so it must be set in the same
 * call before those helpers run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DM2WebLib;
using XmlManagedMsg;

using com.pelvevel.biz.legacy;
using com.pelvevel.biz.helper;
using com.pelvevel.biz.common;
using com.pelvevel.biz.search;
using DM2WebDB;
using System.Threading;
using com.pelvevel.biz.DM2Audit;

namespace com.pelvevel.biz.commands
{
    /// <summary>
    /// Each admin method stores the caller's HandleXMLReqInterface on the instance, so an instance
    /// carries state from one call into the helpers it uses; the view name, the enum-parameter map
    /// and the mutex are static and shared by all instances.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// View name put in the search-group request that GetOutlookCommands builds, so the action
        /// and parameter definitions it returns are the ones registered under this name; as a
        /// public static field that can be changed, a change affects every instance.
        /// </summary>
        public static string ViewName = "OutlookContentStoreCommands";
        /// <summary>
        /// Format of the modifiedTime strings handed to clients: month-day-year, 24-hour time and
        /// milliseconds. ExecuteCommand and GetCommands both use it, so clients see one format
        /// whichever path delivered the command.
        /// </summary>
        private const string dateTimeFormat = "MM-dd-yyyy HH:mm:ss.fff";

        /// <summary>
        /// Holds the string form of default(Guid); GetCommand compares target ids against it to
        /// skip the name lookup for that target and label it "EveryOne".
        /// </summary>
        private string defaultGuid;

        //cv im security related.
        private HandleXMLReqInterface appMgrInterface;


        /// <summary>
        /// Named mutex, so every holder of this name in the operating system shares it, not just
        /// threads of this process; ExecuteCommand takes it so only one command run is prepared and
        /// sent at a time. It is created unowned and released only in ExecuteCommand's finally
        /// block.
        /// </summary>
        private static Mutex cmdExecutionLock = new Mutex(false, "Command_Execution_Lock");

        public Commands()
        {
            // Computed once per instance and used as the key for the "EveryOne" label in
            // GetCommand.
            defaultGuid = default(Guid).ToString();
        }

        /// <summary>
        /// Returns one page of commands for the admin list. The database layer returns XML that is
        /// decoded into the response, after which the creator and modifier GUIDs of all rows are
        /// resolved to names in one batch. A database error code or an exception is reported in
        /// errList; an empty result only logs, leaving no rows but still setting totalCount.
        /// </summary>
        public DM2ContentIndexingMsg.DM2CmdViewResponse ViewCommands(DM2ContentIndexingMsg.DM2CmdViewReq cmdViewReq, CvEntitiesMsg.UserEntity userInfo, HandleXMLReqInterface appMgrItf)
        {
            DM2ContentIndexingMsg.DM2CmdViewResponse cmdViewResp = new DM2ContentIndexingMsg.DM2CmdViewResponse();
            appMgrInterface = appMgrItf;
            cmdViewResp.errList = new List<DM2ContentIndexingMsg.Error>();
            try
            {
                // Rights are checked before any database work; a failure throws 11708, which the
                // CommandException handler below turns into an error entry.
                if (!HasCommandRights(userInfo.userGUID))
                    throw new CommandException(11708, "Logged in user doesnt have required (Admin) capabilities");

                Int32 resultsTotal = 0;
                Int32 errorCode = 0;
                string errorMessage = string.Empty;

                dmCommand dmCommand = new dmCommand();
                // start, pagesize and orderBy are passed through unchanged; resultsTotal is filled
                // by this call and becomes totalCount below.
                string xmlResult = dmCommand.ViewCommands(cmdViewReq.start, cmdViewReq.pagesize, cmdViewReq.orderBy, ref resultsTotal, ref errorCode, ref errorMessage);
                if(errorCode != 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("ViewCommands", 1, "Failed to retrieve commands from DB {0} [{1}]", errorCode, errorMessage);
                    cmdViewResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = errorCode, errLogMessage = errorMessage });
                }                
                else if (String.IsNullOrEmpty(xmlResult))
                {
                    GlobalInitializer.getLogger().DebugLvl("ViewCommands", 1, "No commands found in DB");
                    
                }
                else
                {
                    // The response is decoded from the XML with XMLDecoder.ReadXml; the rows used
                    // below come from its cmdList.
                    cmdViewResp = XMLDecoder.ReadXml(xmlResult, (object)cmdViewResp) as DM2ContentIndexingMsg.DM2CmdViewResponse;

                    //now get the createdby, modifiedby user info
                    Dictionary<string, int> userGuidsViewResultSet = new Dictionary<string, int>();
                    // The dictionary serves as a set: a GUID that appears in several rows, or as
                    // both creator and modifier, collapses into one key, so each distinct user is
                    // looked up once; the int values are placeholders.
                    foreach (DM2ContentIndexingMsg.DM2BasicCmdInfo basicCmdinfo in cmdViewResp.cmdList)
                    {
                        userGuidsViewResultSet[basicCmdinfo.createdByGuid] = 0;
                        userGuidsViewResultSet[basicCmdinfo.modifiedByGuid] = 0;
                    }

                    dmSecurity dmSec = new dmSecurity();
                    // One batched lookup for all distinct GUIDs; the loop below indexes the result
                    // directly, so a GUID missing from it makes the indexer throw, which is
                    // reported as a 1003 error entry.
                    Dictionary<string, string> users = dmSec.GetUserNames(userGuidsViewResultSet, true);

                    foreach (DM2ContentIndexingMsg.DM2BasicCmdInfo basicCmdinfo in cmdViewResp.cmdList)
                    {
                        basicCmdinfo.createdByName = users[basicCmdinfo.createdByGuid];
                        basicCmdinfo.modifiedByName = users[basicCmdinfo.modifiedByGuid];
                    }
                }

                // Reached on the success, database-error and empty paths alike, so totalCount
                // always reflects what the call returned whenever no exception occurred.
                cmdViewResp.totalCount = resultsTotal;

            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                // The handler order matters: SqlException and CommandException are caught before
                // the general Exception so they keep 1005 and their own code instead of falling
                // into 1003.
                GlobalInitializer.getLogger().logException("ViewCommands", sqlEx);
                cmdViewResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1005, errLogMessage = sqlEx.Message });
            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("ViewCommands", ce);
                cmdViewResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage });
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("ViewCommands", ex);
                cmdViewResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message });                
            }

            return cmdViewResp;

        }

        /// <summary>
        /// Internal lookup used by the other methods: reads one command's XML and returns its first
        /// entry, throwing CommandException with the database's code on a nonzero errorCode, or
        /// 1003 on an empty result. No rights check and no name resolution happen here; the
        /// UI-facing callers add those. If the XML decodes to no entries, the new empty DM2CmdInfo
        /// built at the top is returned instead of null.
        /// </summary>
        public DM2ContentIndexingMsg.DM2CmdInfo GetCommand(Int32 commandId)
        {
            DM2ContentIndexingMsg.DM2CmdInfo cmdInfo = new DM2ContentIndexingMsg.DM2CmdInfo();
            Int32 errorCode = 0;
            Int32 runErrorCode = 0;
            string errorMessage = string.Empty;

            dmCommand dmCommand = new dmCommand();
            string xmlResult = dmCommand.GetCommand(commandId ,ref runErrorCode, ref errorCode,  ref errorMessage);
            if (errorCode!= 0)
                throw new CommandException(errorCode, errorMessage);

            if (String.IsNullOrEmpty(xmlResult))
                throw new CommandException(1003, "No command found in DB");

            DM2ContentIndexingMsg.DM2CmdInfoList cmdInfoResult = new DM2ContentIndexingMsg.DM2CmdInfoList();
            cmdInfoResult = XMLDecoder.ReadXml(xmlResult, (object)cmdInfoResult) as DM2ContentIndexingMsg.DM2CmdInfoList;

            // Only the first decoded command is used; any further entries are ignored.
            if (cmdInfoResult.cmds != null && cmdInfoResult.cmds.Count > 0)
            {
                cmdInfo = cmdInfoResult.cmds[0];
            }
            
            return cmdInfo;        
        }

        /// <summary>
        /// Maps a command action name to the parameters whose stored values are enum indexes that
        /// HandleSpecialEnumParams turns into display text. Filled once by the static constructor
        /// and only read afterwards.
        /// </summary>
        private static Dictionary<string, List<string>> specialHandlingEnumParams = new Dictionary<string, List<string>>();

        /// <summary>
        /// Runs once before the type is first used, so the map is ready for every instance. Keys
        /// and values are the ToString() names of enum members, which is why lookups against them
        /// compare names ignoring case.
        /// </summary>
        static Commands()
        {
            //Please add details of any command action that needs the summary to be a string instead of Index value of enum
            specialHandlingEnumParams[DM2ContentIndexingMsg.DM2CmdActions.DISPLAY.ToString()] = new List<string>() { DM2ContentIndexingMsg.DM2CmdActionParameters.displayOptions.ToString(), DM2ContentIndexingMsg.DM2CmdActionParameters.messageActions.ToString() };
        }

        /// <summary>
        /// Rewrites enum-index parameter values into display text for the actions listed in
        /// specialHandlingEnumParams. For each listed action present in the command, it finds the
        /// group of the same name in the Outlook command definitions, then for each listed
        /// parameter finds the stored value and the field's defaultValues, whose names hold an
        /// index and a text separated by '-'. Everything runs in one try, so any exception stops
        /// the conversion, is logged, and leaves the remaining values as stored; the caller sees no
        /// error.
        /// </summary>
        private void HandleSpecialEnumParams(CvEntitiesMsg.UserEntity userInfo, DM2ContentIndexingMsg.DM2CmdInfo cmdInfo)
        {
            try
            {
                if (specialHandlingEnumParams.Count > 0)
                {
                    // The definitions come from GetOutlookCommands with its cache, so a warm cache
                    // adds no database work; a rights failure there comes back as an object with
                    // err set rather than an exception.
                    DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp dataResp = GetOutlookCommands(userInfo);

                    foreach (string action in specialHandlingEnumParams.Keys)
                    {
                        // Actions are matched by name, ignoring case; a listed action that the
                        // command does not contain is skipped.
                        int index = cmdInfo.actions.FindIndex(a => string.Equals(a.actionName, action, StringComparison.OrdinalIgnoreCase));
                        if (index != -1)
                        {
                            //getting the advance search group data
                            int gdInx = dataResp.searchGroupData.FindIndex(a => string.Equals(a.groupName, action, StringComparison.OrdinalIgnoreCase));
                            foreach (string param in specialHandlingEnumParams[action])
                            {
                                //find the param
                                int pInx = cmdInfo.actions[index].paramValues.FindIndex(p => string.Equals(p.valueMap.name, param, StringComparison.OrdinalIgnoreCase));

                                //find the param in the item
                                int fdInx = dataResp.searchGroupData[gdInx].searchFieldData.FindIndex(p => string.Equals(p.fieldName, param, StringComparison.OrdinalIgnoreCase));
                                // A pInx of -1 means the command does not carry this parameter and
                                // nothing changes; fdInx, found by field name, picks the
                                // definition whose defaultValues supply the text.
                                if (pInx != -1)
                                {
                                    string val = cmdInfo.actions[index].paramValues[pInx].valueMap.value;
                                    foreach (DM2ContentIndexingMsg.CommonDataItem item in dataResp.searchGroupData[gdInx].searchFieldData[fdInx].defaultValues)
                                    {
                                        // Example: a stored value "2" and an item named "2-Text"
                                        // split into "2" and "Text", so the value becomes "Text".
                                        // Only the piece before the first dash is compared and
                                        // only the piece between the first and second dash is
                                        // used; the break makes the first matching item win.
                                        string[] strArray = item.name.Split(new char[] { '-' });
                                        if (strArray[0] == val)
                                        {
                                            cmdInfo.actions[index].paramValues[pInx].valueMap.value = strArray[1];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at level 1 only; the command is still returned, with whatever values were
                // converted before the failure.
                GlobalInitializer.getLogger().DebugLvl("Commands:HandleSpecialEnumParams", 1, "Failed to convert value for enum to display in summary {0}", ex.Message);
            }
        }

        /// <summary>
        /// Full view of one command for the UI. Checks rights, adds schedule details, resolves the
        /// names of targets, creator and modifier, changes the copy-option naming, and converts
        /// enum parameters into display text unless enumAsText is false (the edit form keeps the stored index).
        /// </summary>
        public DM2ContentIndexingMsg.DM2CmdInfo GetCommand(Int32 commandId, CvEntitiesMsg.UserEntity userInfo, HandleXMLReqInterface appMgrItf,
            bool enumAsText = true)
        {
            // Starts as an empty object so the catch handlers below always have something to
            // attach the error to and return.
            DM2ContentIndexingMsg.DM2CmdInfo cmdInfo = new DM2ContentIndexingMsg.DM2CmdInfo();
            appMgrInterface = appMgrItf;

            try
            {
                if (!HasCommandRights(userInfo.userGUID))
                    throw new CommandException(11708, "Logged in user doesnt have required (Admin) capabilities");

                // The inner overload throws on failure, so a missing command or database error
                // skips all enrichment and leaves cmdInfo as the empty object with only error set.
                cmdInfo = GetCommand(commandId);

                //if there is a schedule ID, fill in the details
                if (cmdInfo.basicInfo.taskId != 0)
                {
                    // A nonzero taskId means the command has a schedule task; its options are
                    // rebuilt from the scheduler using the appMgrInterface stored just above.
                    Scheduler schedulerHelper = new Scheduler();
                    cmdInfo.basicInfo.scheduleOptions = schedulerHelper.FillScheduleDetails(cmdInfo.basicInfo.taskId, appMgrInterface);
                }
                
                //get the createdby, modifiedby user info
                Dictionary<string, int> userGuids = new Dictionary<string, int>();
                // userGuids works as a set of GUIDs to resolve; duplicates between targets,
                // creator and modifier collapse into one key.
                Dictionary<string, string> users = new Dictionary<string, string>();

                foreach (DM2ContentIndexingMsg.DM2CmdTarget cmdTarget in cmdInfo.users)
                {
                    // Targets equal to defaultGuid, compared ignoring case, are left out of the
                    // lookup; they get the "EveryOne" label added after it.
                    if (!string.Equals(defaultGuid, cmdTarget.entityId, StringComparison.OrdinalIgnoreCase))
                        userGuids[cmdTarget.entityId] = 0;
                }

                if (!String.IsNullOrEmpty(cmdInfo.basicInfo.createdByGuid))
                {
                    userGuids[cmdInfo.basicInfo.createdByGuid] = 0;
                }

                if (!String.IsNullOrEmpty(cmdInfo.basicInfo.modifiedByGuid))
                {
                    userGuids[cmdInfo.basicInfo.modifiedByGuid] = 0;
                }

                dmSecurity dmSec = new dmSecurity();
                users = dmSec.GetUserNames(userGuids, true);
                // Added after the lookup so the label is present even though that GUID was never
                // sent, and it overwrites any name the lookup might have returned for it.
                users[defaultGuid] = "EveryOne";
                
                foreach (DM2ContentIndexingMsg.DM2CmdTarget cmdTarget in cmdInfo.users)
                {
                    // Each target id must now be a key, either resolved above or equal to
                    // defaultGuid; an id missing from the lookup result makes the indexer throw,
                    // which is reported as error 1003.
                    cmdTarget.entityInfo = users[cmdTarget.entityId];
                }

                if (!String.IsNullOrEmpty(cmdInfo.basicInfo.createdByGuid))
                {
                    cmdInfo.basicInfo.createdByName = users[cmdInfo.basicInfo.createdByGuid];
                }

                if (!String.IsNullOrEmpty(cmdInfo.basicInfo.modifiedByGuid))
                {
                    cmdInfo.basicInfo.modifiedByName = users[cmdInfo.basicInfo.modifiedByGuid];
                }

                //With the current config XML changes, we are loosing some of Copy options based on the selection.
                //For ex. if ForceCopyOnOpen option is chosen, the questions related to opening are hidden.
                //So we are loosing "OpenBehaviour = New" instead we will add "ForceCopyOnOpen = false"

                //find "CopyFilesOnOpen" ( Copy Attached files to Computer: Always)
                int copy = cmdInfo.actions.FindIndex(a => string.Equals(a.actionName, DM2ContentIndexingMsg.DM2CmdActions.COPY.ToString(), StringComparison.OrdinalIgnoreCase));
                // Example of the renaming: COPY carries openBehaviour and copyFilesOnOpen =
                // "false", so the openBehaviour entry's name becomes forceCopyOnOpen while its
                // value stays as stored. If either parameter is missing, or copyFilesOnOpen is
                // anything but "false" in any case, nothing changes.
                if (copy != -1)
                {
                    //find OpenBehavior
                    int openBehaviourAction = cmdInfo.actions[copy].paramValues.FindIndex(p => string.Equals(p.valueMap.name, DM2ContentIndexingMsg.DM2CmdActionParameters.openBehaviour.ToString(), StringComparison.OrdinalIgnoreCase));

                    //find CopyFilesOnOpen
                    int copyOnOpenAction = cmdInfo.actions[copy].paramValues.FindIndex(p => string.Equals(p.valueMap.name, DM2ContentIndexingMsg.DM2CmdActionParameters.copyFilesOnOpen.ToString(), StringComparison.OrdinalIgnoreCase));
                    if (copyOnOpenAction != -1 && openBehaviourAction != -1)
                    {
                        //is it false?
                        if (string.Equals(cmdInfo.actions[copy].paramValues[copyOnOpenAction].valueMap.value, "false", StringComparison.OrdinalIgnoreCase))
                        {
                            cmdInfo.actions[copy].paramValues[openBehaviourAction].valueMap.name = DM2ContentIndexingMsg.DM2CmdActionParameters.forceCopyOnOpen.ToString();
                        }
                    }

                }

                if (enumAsText)
                    HandleSpecialEnumParams(userInfo, cmdInfo);
            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                GlobalInitializer.getLogger().logException("GetCommand", sqlEx);
                // Errors are placed on cmdInfo.error rather than thrown; fields filled before the
                // failure are kept, so the object may be partly enriched.
                cmdInfo.error= new DM2ContentIndexingMsg.Error { errorCode = 1005, errLogMessage = sqlEx.Message };
            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("GetCommand", ce);
                cmdInfo.error = new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage };
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("GetCommand", ex);
                cmdInfo.error = new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message };
            }

            return cmdInfo;
        }

        /// <summary>
        /// Deletes commands in bulk: every id is read first to collect its name for auditing and
        /// its schedule task id, then all commands are deleted in one call, then the tasks, then
        /// one audit entry is written per name. Failures come back in errList with the same code
        /// mapping as the other admin methods.
        /// </summary>
        public DM2ContentIndexingMsg.GenericResp DeleteCommands(DM2ContentIndexingMsg.DM2CmdDeleteReq deleteReq, CvEntitiesMsg.UserEntity userInfo, HandleXMLReqInterface appMgrItf)
        {
            DM2ContentIndexingMsg.GenericResp cmdResp = new DM2ContentIndexingMsg.GenericResp();
            cmdResp.errList = new List<DM2ContentIndexingMsg.Error>();

            appMgrInterface = appMgrItf;

            try
            {
                if (!HasCommandRights(userInfo.userGUID))
                    throw new CommandException(11708, "Logged in user doesnt have required (Admin) capabilities");

                // A null request, null id list or empty list is rejected with 1001 before any
                // database work.
                if (deleteReq == null || deleteReq.commandIds == null || deleteReq.commandIds.Count == 0)
                    throw new CommandException(1001, "DeleteCommand request is invalid");

                //need command ids for schedule schedule task deletion
                List<Int32> taskIds = new List<int>();

                //for auditing diffrent command
                List<string> commandNames = new List<string>();

                Int32 errorCode = 0;
                Int32 runErrorCode = 0;
                string errorMessage = string.Empty;

                dmCommand dmCom = new dmCommand();
                // All ids are read before anything is deleted, so an unknown or unreadable id
                // aborts the request with 11703 and no deletion done.
                foreach (Int32 cmdId in deleteReq.commandIds)
                {
                    string xmlResult = dmCom.GetCommand(cmdId, ref runErrorCode, ref errorCode, ref errorMessage);
                    if (errorCode != 0 || String.IsNullOrEmpty(xmlResult))
                    {
                        throw new CommandException(11703, string.Format("Cannot find command with id {0}",cmdId));
                    }

                    // Only the first decoded entry is used; a command whose taskId is 0 or below
                    // has no schedule and adds nothing to taskIds.
                    DM2ContentIndexingMsg.DM2CmdInfo cmdInfo  = ProcessCmdListResponse(xmlResult).cmds[0];

                    commandNames.Add(cmdInfo.basicInfo.name);

                    if (cmdInfo.basicInfo.taskId > 0)
                        taskIds.Add(cmdInfo.basicInfo.taskId);
                }
                

                dmCom.DeleteCommands(deleteReq.commandIds);

                // Schedule tasks are removed after the commands; if that fails, DeleteSchedules
                // throws 11705, the command delete above has already been issued, and the audit
                // loop is skipped.
                DeleteSchedules(taskIds);

                //audit the action
                foreach (string commandName in commandNames)
                    AuditCommandAction(userInfo, commandName, CommonMsg.OperationType.OPERATION_DELETE);

            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("DeleteCommands", ce);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage });

            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                GlobalInitializer.getLogger().logException("DeleteCommands", sqlEx);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1005, errLogMessage = sqlEx.Message });
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DeleteCommands", ex);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message });                
            }

            return cmdResp;
        }

        /// <summary>
        /// Precondition checks for add and update, each failure thrown as CommandException: at
        /// least one target user and one action, a nonzero cmdid for updates, no action id
        /// repeated, and a retention period that outlasts the schedule. A retentionPeriod of -1 or
        /// null scheduleOptions skips the retention check.
        /// </summary>
        private void ValidateInsertCommand(DM2ContentIndexingMsg.DM2CmdInsertReq cmdReq, CommonMsg.OperationType opType)
        {
            // A null list and an empty list are treated alike; either throws 1001.
            if (cmdReq.users == null || cmdReq.users.Count == 0)
                throw new CommandException(1001, "No target users specified in the command");

            //due to UI designed inconsistency, we have null and count0
            if (cmdReq.actions == null || cmdReq.actions.Count == 0)
                throw new CommandException(1001, "No actions specified in the command");
            
            // Adds pass cmdid 0 and receive an id from AddCommand in UpdateOrAddCommand; only
            // updates need an existing one.
            if(opType == CommonMsg.OperationType.OPERATION_MOD && cmdReq.basicInfo.cmdid == 0)
                throw new CommandException(11703, "Update command doesnt have valid command id");

            //each action should come only once in a command
            if (cmdReq.actions.GroupBy(action => action.actionId).Any(grp => grp.Count() > 1))
                throw new CommandException(11714, "Same action present multiple items in a command");

            //Validate retention period options
            if (cmdReq.basicInfo.retentionPeriod != -1 && cmdReq.basicInfo.scheduleOptions != null)
            {
                // Only the one-time and weekly frequencies are checked; any other freq_type passes
                // without a retention check.
                GlobalInitializer.getLogger().DebugLvl("ValidateInsertCommand", 2, "Validating retention period for scheduled command...");
                switch (cmdReq.basicInfo.scheduleOptions.freq_type)
                {
                    case DM2ContentIndexingMsg.DM2FreqType.FREQ_ONETIME:
                        // The three fields are added as plain numbers and the sum is read as unix
                        // seconds, so each must already be a seconds value; the sum is UInt32 and,
                        // in the default unchecked context, wraps rather than failing if it
                        // overflows.
                        UInt32 scheduledTime = cmdReq.basicInfo.scheduleOptions.start_date + cmdReq.basicInfo.scheduleOptions.start_time_hour + cmdReq.basicInfo.scheduleOptions.start_time_min;
                        GlobalInitializer.getLogger().DebugLvl("ValidateInsertCommand", 2, "unix seconds {0}", scheduledTime);

                        DateTime scheduledDatetime = Utilities.getDateTimeFromUnixSeconds(scheduledTime);
                        DateTime now = DateTime.UtcNow;

                        GlobalInitializer.getLogger().DebugLvl("ValidateInsertCommand", 2, "scheduled dateTime :{0} currentDateTime: {1}", scheduledDatetime, now);

                        // The run must fall before now plus retentionPeriod − 1 days. Example:
                        // retentionPeriod 3 and a run 5 days ahead give now + 2 days < run time,
                        // so 11740 is thrown; a run 1 day ahead passes. With retentionPeriod 1 any
                        // run later than the current moment fails.
                        if (now.AddDays(cmdReq.basicInfo.retentionPeriod - 1) < scheduledDatetime)
                        {
                            throw new CommandException(11740, "Retention period is less than command scheduled time");
                        }
                        break;

                    case DM2ContentIndexingMsg.DM2FreqType.FREQ_WEEKLY:
                        // A weekly schedule needs more than 7 days of retention; 7 or less throws
                        // 11740.
                        if (cmdReq.basicInfo.retentionPeriod <= 7)
                        {
                            throw new CommandException(11740, "Retention period is less than command scheduled time");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a new command or updates an existing one, chosen by opType. After rights and
        /// request checks, an update reconciles the schedule task with the stored command, then the
        /// request is XML-encoded and saved through AddCommand for both cases and the returned id
        /// is written back into the request. The command is then handed to ScheduleCommands unless
        /// it is an update without schedule options, and the action is audited. baseUri is passed
        /// through to the scheduler.
        /// </summary>
        public DM2ContentIndexingMsg.GenericResp UpdateOrAddCommand(DM2ContentIndexingMsg.DM2CmdInsertReq cmdReq, CvEntitiesMsg.UserEntity userInfo, HandleXMLReqInterface appMgrItf, CommonMsg.OperationType opType, string baseUri)
        {
            DM2ContentIndexingMsg.GenericResp cmdResp = new DM2ContentIndexingMsg.GenericResp();
            appMgrInterface = appMgrItf;
            Int32 errorCode = 0;
            string errorMessage = string.Empty;
            cmdResp.errList = new List<DM2ContentIndexingMsg.Error>();
            
            try
            {
                // The rights check runs before validation, so a caller without rights gets 11708
                // even for a malformed request.
                if (!HasCommandRights(userInfo.userGUID))
                    throw new CommandException(11708, "Logged in user doesnt have required (Admin) capabilities");

                ValidateInsertCommand(cmdReq, opType);

                DM2ContentIndexingMsg.DM2CmdInfo cmdInfo = null;
                if(opType == CommonMsg.OperationType.OPERATION_MOD)
                {
                    // The internal overload throws on a database error or when nothing is found,
                    // so updating an unknown id fails here before anything is written.
                    cmdInfo = GetCommand(cmdReq.basicInfo.cmdid);

                    //check if the schedule is removed from command
                    if(cmdInfo != null && cmdInfo.basicInfo.taskId != 0 && cmdReq.basicInfo.scheduleOptions == null)
                    {
                        //delete the schedule task associated with this command
                        DeleteSchedules(new List<Int32>() { cmdInfo.basicInfo.taskId });
                        // Cleared so the encoded request no longer refers to the deleted task; in
                        // the other branch the stored taskId is copied in so the existing task id
                        // reaches ScheduleCommands.
                        cmdReq.basicInfo.taskId = 0;
                    }
                    else
                        cmdReq.basicInfo.taskId = cmdInfo.basicInfo.taskId;
                }
                

                //insert this command in database
                Int32 commandId = 0;
                // The whole request, including the taskId adjusted above, is encoded and handed to
                // the database in one call; the same call serves add and update.
                string addCmdRequest = XMLEncoder.encode(cmdReq);

                dmCommand dmCom = new dmCommand();
                // userInfo.userGUID is passed as the acting user; commandId comes back through ref
                // and is checked below.
                dmCom.AddCommand(addCmdRequest, userInfo.userGUID, ref errorCode, ref errorMessage, ref commandId);
                if (errorCode != 0)
                {
                    if (opType == CommonMsg.OperationType.OPERATION_ADD)
                        throw new CommandException(errorCode, string.Format("failed to add command to DB : {0} -- {1}" , errorCode, errorMessage ));
                    else
                        throw new CommandException(errorCode, string.Format("failed to update command to DB : {0} -- {1}", errorCode, errorMessage));
                }

                // A zero id with no error code still counts as failure (11704), since scheduling
                // and auditing below need a real id.
                if(commandId == 0)
                {
                    throw new CommandException(11704, "failed to add command to DB : CommandId is invalid ");
                }

                // Written back so ScheduleCommands works with the saved id; for adds this is the
                // newly assigned one.
                cmdReq.basicInfo.cmdid = commandId;
                
                // An update without schedule options only saves; it is neither scheduled nor
                // dispatched. An add without schedule options still goes to ScheduleCommands with
                // null options, the immediate case, and a scheduling failure for an add deletes
                // the new command again.
                if (opType == CommonMsg.OperationType.OPERATION_MOD && cmdReq.basicInfo.scheduleOptions == null)
                {
                    //do nothing.. Since its just a immediate task NOT Schedule task       
                    GlobalInitializer.getLogger().DebugLvl("UpdateOrAddCommand", 2, "Immediate Command modified. It will not be dispatched to clients now");
                }
                else
                {
                    //Config XML changed to support only immediate or ONeTime
                    //schedule or modify this command
                    ScheduleCommands(cmdReq.basicInfo.cmdid, cmdReq.basicInfo.name, cmdReq.basicInfo.scheduleOptions, userInfo, cmdReq.basicInfo.taskId, baseUri, opType);
                }

                //audit the action
                AuditCommandAction(userInfo, cmdReq.basicInfo.name, opType);


            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("UpdateOrAddCommand", ce);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage });

            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                GlobalInitializer.getLogger().logException("UpdateOrAddCommand", sqlEx);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1005, errLogMessage = sqlEx.Message });

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("UpdateOrAddCommand", ex);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message });
            }

            return cmdResp;
        }

        /// <summary>
        /// Runs a stored command immediately: confirms it can be read, then passes its id to
        /// ScheduleCommands for an unscheduled run. Nothing is sent to clients from here.
        /// </summary>
        public DM2ContentIndexingMsg.GenericResp RunCommand(int commandId, CvEntitiesMsg.UserEntity userInfo, HandleXMLReqInterface appMgrItf, string baseUri)
        {
            DM2ContentIndexingMsg.GenericResp cmdResp = new DM2ContentIndexingMsg.GenericResp();
            cmdResp.errList = new List<DM2ContentIndexingMsg.Error>();
            appMgrInterface = appMgrItf;
            try
            {
                if (!HasCommandRights(userInfo.userGUID))
                    throw new CommandException(11708, "Logged in user doesnt have required (Admin) capabilities");

                Int32 errorCode = 0;
                Int32 runErrorCode = 0;
                string errorMessage = string.Empty;
                dmCommand dmCom = new dmCommand();
                string xmlResult = dmCom.GetCommand(commandId, ref runErrorCode, ref errorCode, ref errorMessage);
                if (errorCode != 0 || String.IsNullOrEmpty(xmlResult))
                {
                    GlobalInitializer.getLogger().DebugLvl("RunCommand", 1, "Failed to get details of command {0} from DB {1} [{2}] " , commandId, errorCode, errorMessage);
                    throw new CommandException(11731, "Failed to get details of command from DB");
                }
                
                // Null options, task id 0 and OPERATION_EXECUTE make this a one-off run;
                // ScheduleCommands skips storing a task id for execute, so the command keeps any
                // existing schedule.
                DM2ContentIndexingMsg.DM2CmdInfo cmdInfo= ProcessCmdListResponse(xmlResult).cmds[0];
             
                //schedule this now
                ScheduleCommands(cmdInfo.basicInfo.cmdid, cmdInfo.basicInfo.name, null, userInfo, 0, baseUri, CommonMsg.OperationType.OPERATION_EXECUTE );
                
            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("RunCommand", ce);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage });

            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                GlobalInitializer.getLogger().logException("RunCommand", sqlEx);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1005, errLogMessage = sqlEx.Message });
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("RunCommand", ex);
                cmdResp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message });
            }

            return cmdResp;
        }

        /// <summary>
        /// Runs one command and pushes it to connected clients: a run row is inserted, the command
        /// is read, each action becomes a DM2CmdDetail tagged with the run id and the row's
        /// modified time, and the encoded list is sent through NotifyClients. The named mutex
        /// serialises these runs. Failures are returned in the Error object instead of thrown, and
        /// a failed run is marked with status 1 after the mutex is released; on success the Error
        /// is returned as created, with no values set.
        /// </summary>
        public DM2ContentIndexingMsg.Error ExecuteCommand(int commandId, int jobId, string loginToken){

            Int32 runId = 0;
            int status = 0;
            DM2ContentIndexingMsg.Error err = new DM2ContentIndexingMsg.Error();

            //To avoid simultaneous execution of commands, lock will be acquired when execution starts
            bool mutexAcquired = false;
            // Logged at level 10 before waiting, so a run stuck on the lock shows this line
            // without the later "ExecuteCommand called" one.
            GlobalInitializer.getLogger().DebugLvl("ExecuteCommand", 10, "Acquiring lock before ExecuteCommand {0} ", commandId);
            try
            {
                try
                {
                    // WaitOne with no timeout blocks until the mutex is free, so a run waits
                    // behind any other holder for as long as it takes, and returns true once
                    // ownership is taken.
                    if (cmdExecutionLock.WaitOne())
                        mutexAcquired = true;
                }
                catch (AbandonedMutexException)
                {
                    // A previous holder ended without releasing the mutex; this thread owns it now.
                    mutexAcquired = true;
                }

                GlobalInitializer.getLogger().DebugLvl("ExecuteCommand", 2, "ExecuteCommand called for command {0} ", commandId);
                dmCommand dmCom = new dmCommand();
                // The new run row must come back with run_id and modified_time; no rows means the
                // run was not recorded and the command is not sent (11731).
                DataTable runResultSet = dmCom.InsertNewRun(commandId, jobId);
                if (runResultSet == null || runResultSet.Rows == null || runResultSet.Rows.Count == 0)
                {
                    throw new CommandException(11731, "Failed to update runtime in DB");
                }
                else
                {
                    // runId is set before the later steps that can fail, so those failures can
                    // still mark this run as failed below.
                    runId = runResultSet.Rows[0].Field<int>(DM2WebDB.dmCommand.Columns.run_id.ToString());
                    Int32 modifiedTime = runResultSet.Rows[0].Field<int>(DM2WebDB.dmCommand.Columns.modified_time.ToString());

                    Int32 errorCode = 0;
                    Int32 runErrorCode = 0;
                    string errorMessage = string.Empty;

                    //Method to get details based on command Id                            
                    string xmlResult = dmCom.GetCommand(commandId, ref runErrorCode, ref errorCode, ref errorMessage);
                   
                    // The command is read after the run row exists; a read failure throws 11731
                    // and the run is then marked failed through runId.
                    if (errorCode != 0 || String.IsNullOrEmpty(xmlResult))
                    {
                        GlobalInitializer.getLogger().DebugLvl("ExecuteCommand", 1, "Failed to get details of command {0} from DB {1} [{2}] ", commandId, errorCode, errorMessage);
                        throw new CommandException(11731, "Failed to get details of command from DB");
                    }

                    DM2ContentIndexingMsg.DM2CmdInfo cmdInfo = ProcessCmdListResponse(xmlResult).cmds[0];
                    DM2ContentIndexingMsg.DM2CmdsToUser cmdToUser = new DM2ContentIndexingMsg.DM2CmdsToUser();
                    
                    bool forceADLookup = false;
                    // A setting whose text is "TRUE" in any case turns the flag on; a missing,
                    // empty or other value leaves it off. The flag travels to clients along with
                    // the target users.
                    object obj = new dmSetting().GetSetting("FORCE_AD_LOOKUP_TO_EXPAND_GROUP");
                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        forceADLookup = obj.ToString().ToUpper() == "TRUE" ? true : false;
                    }
                    cmdToUser.forceADLookup = forceADLookup;
                    cmdToUser.users = cmdInfo.users;
                    cmdToUser.commands = new List<DM2ContentIndexingMsg.DM2CmdDetail>();

                    // Each action becomes one entry whose commandId is the action's aid, not the
                    // command id; every entry shares the same runId and the modified time from the
                    // run row.
                    foreach (DM2ContentIndexingMsg.DM2CmdAction act in cmdInfo.actions)
                    {
                        DM2ContentIndexingMsg.DM2CmdDetail cmd = new DM2ContentIndexingMsg.DM2CmdDetail();
                        cmd.paramValues = act.paramValues;
                        cmd.action = act.actionName;
                        cmd.commandId = act.aid;
                        cmd.modifiedTime = Utilities.getDateTimeFromUnixSeconds(modifiedTime).ToString(dateTimeFormat);
                        cmd.runid = runId;
                        cmdToUser.commands.Add(cmd);
                    }
                    
                    // The whole list goes out in one message; NotifyClients throws 11732 when no
                    // RTC server connection is made and 11733 for other send failures.
                    string commandxml = XMLEncoder.encode(cmdToUser);
                    NotifyClients(commandxml, loginToken);
                }
            }
            catch (CommandException cEx)
            {
                // 11732, the no-connection case from NotifyClients, is not counted as a failure:
                // status stays 0, the run is not marked failed and the returned Error stays empty.
                // Other CommandExceptions set status 1 and are returned without being logged here.
                if (cEx.errorCode != 11732)
                {
                    status = 1;//Failure
                    err.errorCode = cEx.errorCode;
                    err.errLogMessage = cEx.errorMessage;
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged and reported as 11731, and the run is marked
                // failed below.
                status = 1; //Failure
                GlobalInitializer.getLogger().logException("ExecuteCommand", ex);
                err.errorCode = 11731;
                err.errLogMessage = ex.Message;
            }
            finally
            {
                // Released only when this call owns the mutex; ReleaseMutex from a thread that
                // does not own it throws.
                if (mutexAcquired)
                {
                    GlobalInitializer.getLogger().DebugLvl("ExecuteCommand", 10, "Releasing lock after ExecuteCommand {0} ", commandId);
                    cmdExecutionLock.ReleaseMutex();
                }
            }

            //Update runs that have completed with failure
            if (runId > 0 && status != 0)
            {
                // Runs after the lock is released and outside the try, so an exception while
                // updating the status reaches the caller. Successful runs are not updated here.
                dmCommand dmCom = new dmCommand();
                dmCom.UpdateRunStatus(runId, status);
            }

            return err;
        }

        /// <summary>
        /// Server-side check of one action's parameters. The action name picks an ActionHandler; if
        /// there is none, or it needs no validation, an empty response is returned. Otherwise the
        /// parameters go to the handler together with the Outlook command definitions, and its
        /// response replaces the one built here. Errors are placed in the response's error field.
        /// </summary>
        public DM2ContentIndexingMsg.DM2CmdValidateActionResp ValidateAction(DM2ContentIndexingMsg.DM2CmdValidateActionReq validateReq, CvEntitiesMsg.UserEntity userInfo)
        {
            DM2ContentIndexingMsg.DM2CmdValidateActionResp validateActionResp = new DM2ContentIndexingMsg.DM2CmdValidateActionResp();
            try
            {
                //Find the action in list, validate the param
                if (string.IsNullOrEmpty(validateReq.actionName))
                    throw new CommandException(1001, "Action name is not specified in input");

                //Create the actionHandler object
                ActionHandler actionHandler = ActionHandlerFactory.getActionHandler(validateReq.actionName);
                // This path returns without looking at paramValues, even when they are null or
                // empty.
                if(actionHandler == null || !actionHandler.validationRequired)
                {
                    GlobalInitializer.getLogger().DebugLvl("ValidateAction", 2, "No specific validation required for this action {0}", validateReq.actionName);   
                }                
                else
                {
                    //Call the actionHandler to Validate parameters
                    if (validateReq.paramValues == null || validateReq.paramValues.Count == 0)
                        throw new CommandException(11702, "No parameters found to validate");

                    // GetOutlookCommands also checks rights, but reports a failure in dataResp.err
                    // instead of throwing, so this method carries on and passes that object to the
                    // handler.
                    DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp dataResp = GetOutlookCommands(userInfo);
                    validateActionResp = actionHandler.ValidateParameters(validateReq.paramValues, dataResp);
                }
                     
              

            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("ValidateAction", ce);
                validateActionResp.error= new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage };
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("ValidateAction", ex);
                validateActionResp.error = new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message };
            }

            return validateActionResp;
        }

        /// <summary>
        /// True only when the capability lookup for this user succeeds and hasCapability accepts
        /// the value 1 for it; any exception during the lookup is logged and counts as no rights.
        /// </summary>
        public bool HasCommandRights(string userGuid)
        {
            bool hasCommandsCap = false;
            try
            {
                hasCommandsCap = pelvevel.biz.common.utils.hasCapability(pelvevel.biz.common.utils.GetUserCapability(userGuid, "", "", false), 1);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("Commands:HasCommandRights", ex);
                hasCommandsCap = false;
            }

            return hasCommandsCap;
        }

        /// <summary>
        /// Returns the commands that apply to one client user, flattened to one DM2CmdDetail per
        /// action of each command that has at least one run. userName is resolved to an identity
        /// string that selects the commands in the database together with the client type and a
        /// modified-time cutoff. Every exception is logged and swallowed, so the caller always gets
        /// a response, possibly with an empty list and no ownerGuid.
        /// </summary>
        public DM2ContentIndexingMsg.DM2CmdsToUser GetCommands(DM2ContentIndexingMsg.DM2CmdRequest cmdRequest, string userName)
        {
            GlobalInitializer.getLogger().DebugLvl("Commands::DM2CmdRequest", 2, "Request : [{0}]", pelvevel.biz.common.utils.EncodeWrapper(cmdRequest));
            DM2ContentIndexingMsg.DM2CmdsToUser commands = new DM2ContentIndexingMsg.DM2CmdsToUser();
            commands.commands = new List<DM2ContentIndexingMsg.DM2CmdDetail>();
            try
            {
                // A null request or empty userName throws 1001, which the general catch below only
                // logs; the caller gets an empty list.
                if (cmdRequest == null || String.IsNullOrEmpty(userName))
                    throw new CommandException(1001, "Invalid input received for GetCommands");

                //get AD info for the user for getting applicable commands
                string ownerGuid = SearchUtils.GetUserAndGroupGUIDS(userName, string.Empty);
                // An unresolved user throws 11706, which is likewise only logged.
                if (string.IsNullOrEmpty(ownerGuid))
                {
                    throw new CommandException(11706, string.Format("Failed to fetch AD Info for owner", userName));
                }

                //owner guid: azureguid;domain;GUID;user;upn;
                //cmdClient expects only azureguid in this field. So safe asl.
                string[] ownerSplit = ownerGuid.Split(new char[] { ';' });
                // Split always yields at least one element, so ownerGuid becomes the text before
                // the first ';', or the whole string if there is none. The full string, not this
                // first part, is what goes to the database below.
                if (ownerSplit != null && ownerSplit.Length > 0)
                {
                    commands.ownerGuid = ownerSplit[0];
                }

                //GetUserCommands
                Int32 resultsTotal = 0;
                Int32 errorCode = 0;
                string errorMessage = string.Empty;


                // An empty cutoff becomes DateTime.MinValue's text, which Convert.ToDateTime
                // parses back under the same culture, so a missing cutoff means the earliest
                // possible time.
                if (string.IsNullOrEmpty(cmdRequest.modifiedTime))
                    cmdRequest.modifiedTime = DateTime.MinValue.ToString();

                long modifiedTimeUnixSeconds = Utilities.getUnixTimeFromDateTime(Convert.ToDateTime(cmdRequest.modifiedTime));
                GlobalInitializer.getLogger().DebugLvl("Commands::DM2CmdRequest", 5, "{0} converted to unix time {1}", cmdRequest.modifiedTime, modifiedTimeUnixSeconds);

                dmCommand dmCommand = new dmCommand();
                // clientType is cast to int for the database call, and the cutoff is passed as
                // unix seconds.
                string cmdsXml = dmCommand.GetUserCommands(ownerGuid, (int)cmdRequest.clientType, modifiedTimeUnixSeconds, ref resultsTotal, ref errorCode, ref errorMessage);

                
                // A database error is only logged: the response goes back with ownerGuid set and
                // no commands.
                if (errorCode != 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Commands::DM2CmdRequest", 1, "Failed to fetch commands for user errorCode: {0} errorMessage: {1}", errorCode, errorMessage);
                }
                else if (String.IsNullOrEmpty(cmdsXml))
                {
                    GlobalInitializer.getLogger().DebugLvl("Commands::DM2CmdRequest", 2, "No commands available to return to user " );
                }
                else
                {
                    // Only this path decodes and flattens; commands with no runs contribute
                    // nothing.
                    DM2ContentIndexingMsg.DM2CmdInfoList cmdList = ProcessCmdListResponse(cmdsXml);

                   
                    foreach (DM2ContentIndexingMsg.DM2CmdInfo cmd in cmdList.cmds)
                    {
                        //Flatten the comaand for client consumption based on the action param runs
                        foreach (DM2ContentIndexingMsg.DM2CmdAction action in cmd.actions)
                        {
                            //We will only consider the commands that were ran atleast once and 
                            //that is reflected in runs
                            if (cmd.runs != null && cmd.runs.Count > 0)
                            {
                                DM2ContentIndexingMsg.DM2CmdDetail flatCmd = new DM2ContentIndexingMsg.DM2CmdDetail();
                                flatCmd.commandId = action.aid;
                                flatCmd.action = action.actionName;
                                flatCmd.paramValues = action.paramValues;

                                // Runs are sorted newest first by runtime; the newest supplies
                                // runid and modifiedTime and the rest become otherRuns. Example:
                                // runtimes 100, 300 and 200 sort to 300, 200, 100, so the run at
                                // 300 is reported and the other two go into otherRuns.
                                List<DM2ContentIndexingMsg.DM2CmdRunInfo> runSortedList = cmd.runs.OrderByDescending(run => run.runtime).ToList();
                                flatCmd.runid = runSortedList[0].runid;
                                flatCmd.modifiedTime = Utilities.getDateTimeFromUnixSeconds(runSortedList[0].runtime).ToString(dateTimeFormat);


                                //find diff runs for that only for retry purpose
                                flatCmd.otherRuns = new List<DM2ContentIndexingMsg.DM2CmdRunInfo>();
                                // With a single run GetRange(1, 0) returns an empty list, so
                                // otherRuns is empty rather than null.
                                flatCmd.otherRuns.AddRange(runSortedList.GetRange(1, runSortedList.Count - 1));

                                commands.commands.Add(flatCmd);
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; whatever was added to commands before the failure is
                // still returned.
                GlobalInitializer.getLogger().logException("Commands::DM2CmdRequest", ex);
            }

            GlobalInitializer.getLogger().DebugLvl("Commands::DM2CmdRequest", 3, "Response : [{0}]", pelvevel.biz.common.utils.EncodeWrapper(commands));
            return commands;
        }

        
        /// <summary>
        /// Builds the edit form for one command: all Outlook command definitions are fetched fresh,
        /// each group and field the command uses is marked selected and given the command's record
        /// ids and stored values, the groups are sorted, and the command's basic info and targets
        /// are copied in. Errors are returned in editResp.error.
        /// </summary>
        public DM2ContentIndexingMsg.DM2CmdEditResponse OnEditCommand(Int32 commandId, CvEntitiesMsg.UserEntity userInfo, HandleXMLReqInterface appMgrItf)
        {
            DM2ContentIndexingMsg.DM2CmdEditResponse editResp = new DM2ContentIndexingMsg.DM2CmdEditResponse();
            try
            {
                //this will take care of capability check also
                editResp.actions = GetOutlookCommands(userInfo, false);                
                // useCache false builds a new definition list that is not added to the cache, so
                // the selection flags set below are written onto an object made for this call.
                if (editResp.actions == null)
                    throw new CommandException(1003, "Failed to fetch list of available outlook commands  from DB");

                // The definitions call reports rights and lookup failures in err rather than
                // throwing; they are rethrown here so the edit stops at the first failure.
                if(editResp.actions.err != null && editResp.actions.err.errorCode != 0)
                    throw new CommandException(editResp.actions.err.errorCode, editResp.actions.err.errLogMessage);

                //get the command to be edited.
                DM2ContentIndexingMsg.DM2CmdInfo cmdInfo = GetCommand(commandId, userInfo, appMgrItf, false);
                if(cmdInfo == null)
                    throw new CommandException(1003, "Failed to get command from DB");

                foreach (DM2ContentIndexingMsg.AdvanceSearchGroupData groupData in editResp.actions.searchGroupData)
                {
                    int actionIndex = -1;
                    // Actions are matched to groups by actionId against groupID; a matched group
                    // records the action's aid as its record id.
                    if((actionIndex = cmdInfo.actions.FindIndex(a => a.actionId == groupData.groupID)) != -1)
                    {
                        groupData.isSelected = true;
                        groupData.recordId = cmdInfo.actions[actionIndex].aid;
                        groupData.recordType = DM2ContentIndexingMsg.RecordType.CommandAction;

                        if(groupData.searchFieldData != null)
                        {
                            foreach (DM2ContentIndexingMsg.AdvanceSearchFieldData fieldData in groupData.searchFieldData)
                            {
                                int valueIndex = -1;
                                if (cmdInfo.actions[actionIndex].paramValues != null)
                                {
                                    // Parameters are matched by paramGuid against fieldGuid; a
                                    // match with a null valueMap leaves the field unselected.
                                    if ((valueIndex = cmdInfo.actions[actionIndex].paramValues.FindIndex(p => p.paramGuid == fieldData.fieldGuid)) != -1)
                                    {
                                        if (cmdInfo.actions[actionIndex].paramValues[valueIndex].valueMap != null)
                                        {
                                            fieldData.isSelected = true;
                                            fieldData.recordId = cmdInfo.actions[actionIndex].paramValues[valueIndex].paramid;
                                            fieldData.recordType = DM2ContentIndexingMsg.RecordType.CommandParam;
                                            // The stored value is set as the field's initial value
                                            // unchanged; because GetCommand was called with
                                            // enumAsText false, enum parameters still hold their
                                            // index here.
                                            fieldData.initialDefaultValue = new DM2ContentIndexingMsg.CommonDataItem {name = cmdInfo.actions[actionIndex].paramValues[valueIndex].valueMap.value };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //Sorting the list based on our own comparer so that the order will remain same .. Create new<Wcf> command and Edit command
                editResp.actions.searchGroupData = editResp.actions.searchGroupData.OrderBy(a => a, new DM2GroupComparer()).ToList();
            
                // basicInfo includes the schedule options GetCommand filled in when the command
                // has a task.
                editResp.basicInfo = cmdInfo.basicInfo;
                editResp.users = cmdInfo.users;

            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("GetOutlookCommands", ce);
                editResp.error = new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage };
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("GetOutlookCommands", ex);
                editResp.error = new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message };
            }

            GlobalInitializer.getLogger().DebugLvl("GetOutlookCommands", 5, "OnEditCommand response {0}", XMLEncoder.encode(editResp));
               
            return editResp;
        }

        /// <summary>
        /// Returns the Outlook command definitions, groups for actions and fields for parameters,
        /// used by the edit, validate and enum-conversion paths. With useCache true a cached copy
        /// under "OutlookCommands" is returned when present; otherwise the list is built from the
        /// search-group data for ViewName, each group is flagged with whether its ActionHandler
        /// needs server validation, and the result is cached. Failures are not thrown but placed in
        /// err; the result can still be null if the search-group lookup returns null.
        /// </summary>
        public DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp GetOutlookCommands(CvEntitiesMsg.UserEntity userInfo, bool useCache = true)
        {
            DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp resp = null;
            try
            {
                // The rights check runs before the cache is read, so a cache hit does not skip it.
                if (!HasCommandRights(userInfo.userGUID))
                    throw new CommandException(11708, "Logged in user doesnt have required (Admin) capabilities");

                //First check if the value for "OutlookCommands was already computed"
                if(useCache)
                    resp = DM2WebLib.DM2Cache.CacheImpl.Get("OutlookCommands", DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DM2CmdActions) as DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp;

                if (resp == null)
                {
                    DM2ContentIndexingMsg.GetAdvanceSearchGroupDataReq getDataReq = new DM2ContentIndexingMsg.GetAdvanceSearchGroupDataReq();

                    getDataReq.ViewName = ViewName;
                    getDataReq.groupId = -1;

                    AdvanceSearchCriteria acHelper = new AdvanceSearchCriteria();
                    
                    resp = acHelper.GetAdvSearchGroupData(getDataReq);

                    // Only a result without err is flagged and cached; a result with err is
                    // returned as it came and is not cached, so the next call tries again.
                    if (resp != null && resp.err == null)
                    {
                        //go thru each item and add the required server validation flag for the action
                        foreach(DM2ContentIndexingMsg.AdvanceSearchGroupData data in resp.searchGroupData)
                        {
                            // Groups are matched to handlers by groupName; a group without a
                            // handler keeps the needServerValidation value it came with.
                            ActionHandler actionHandler = ActionHandlerFactory.getActionHandler(data.groupName);
                            if (actionHandler != null)
                                data.needServerValidation = actionHandler.validationRequired;
                        }
                        
                        //Add it to cache
                        if (useCache)
                            DM2WebLib.DM2Cache.CacheImpl.Add("OutlookCommands", resp, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DM2CmdActions);

                    }
                }


            }
            catch (CommandException ce)
            {
                GlobalInitializer.getLogger().logException("GetOutlookCommands", ce);
                
                // If the failure happened before any result existed, a new response is created so
                // the error has somewhere to go.
                if(resp == null )                    
                    resp = new DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp();

                resp.err= new DM2ContentIndexingMsg.Error { errorCode = ce.errorCode, errLogMessage = ce.errorMessage };
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("GetOutlookCommands", ex);
                if (resp == null)
                    resp = new DM2ContentIndexingMsg.GetAdvanceSearchGroupDataResp();
                resp.err = new DM2ContentIndexingMsg.Error { errorCode = 1003, errLogMessage = ex.Message };
            }

            return resp;
        }

        #region PrivateMethods


        /// <summary>
        /// Reports whether scheduling is possible, based on the workflow lookup for
        /// Scheduler.url_workflow_name; any exception during that lookup is logged and gives false.
        /// </summary>
        private bool CanCommandsBeScheduled()
        {
            bool bHasWorkFlow = true;

            try
            {
                Int32 runErrorCode = 0;
                Int32 errorCode = 0;

                    //Check Workflow is committed in DB.                
                dmWorkflow dmWorkflow = new dmWorkflow();
                dmWorkflow.GetWorkflowDetails(Scheduler.url_workflow_name, out runErrorCode, out errorCode);
                if (errorCode != 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("CanCommandsBeScheduled", 1, "Workflow {0} deployed in commserv. Schedluing commands is possible", errorCode);
                    bHasWorkFlow = true;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("CanCommandsBeScheduled", 1, "Workflow {0} NOT deployed in any workflow engine. Schedluing commands is not possible", Scheduler.url_workflow_name);
                    bHasWorkFlow = false;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("CanCommandsBeScheduled", ex);
                bHasWorkFlow = false;
            }

            return bHasWorkFlow;
        }

        /// <summary>
        /// Deletes the scheduler tasks for the given ids in one request through appMgrInterface,
        /// which the calling public method must already have set. Null or empty input is only
        /// logged. A nonzero error code from the scheduler throws 11705 with the ids joined by
        /// commas, e.g. tasks 4 and 9 give "4,9".
        /// </summary>
        private void DeleteSchedules(List<Int32> taskIds)
        {
            //delete the task associated with this command as well
            if (taskIds != null && taskIds.Count > 0)
            {
                Scheduler schedulerHelper = new Scheduler();
                CVGuiMsg.GenericResp taskResp = schedulerHelper.DeleteSchedules(taskIds, appMgrInterface);
                string commaSeparatedTasks = string.Join(",", taskIds.ToArray());
                if (taskResp.errorCode != 0)
                {
                    throw new CommandException(11705, string.Format("Failed to delete the schedules {0} - {1}", commaSeparatedTasks, taskResp.errorMessage));
                }

            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("DeleteSchedules", 2, "No taskIds found to delete");   
            }
        }


        /// <summary>
        /// Creates or updates the workflow task for a command, passing "ExecuteCommand" and the
        /// command id to the scheduler. When that fails during an add, the command just saved is
        /// deleted so none is left without its task, and the failure is thrown as 11712. On
        /// success, adds and updates store the resulting task id on the command, or 0 when there
        /// were no schedule options; OPERATION_EXECUTE leaves the stored id unchanged.
        /// </summary>
        private void ScheduleCommands(int cmdid, string cmdName, DM2ContentIndexingMsg.DM2ScheduleOptions schOptions,
                                            CvEntitiesMsg.UserEntity userInfo, int taskId, string baseUri, CommonMsg.OperationType opType)
        {

            string taskName = cmdName;
            Scheduler scHelper = new Scheduler();

            // taskId is passed by ref so the scheduler can return the task it used; that value is
            // what gets stored below.
            CVGuiMsg.GenericResp schedResp = scHelper.ScheduleURLWorkflow<int>(baseUri, taskName, schOptions, "ExecuteCommand", cmdid, userInfo, appMgrInterface, ref taskId);
            if (schedResp.errorCode != 0)
            {
                if (opType == CommonMsg.OperationType.OPERATION_ADD)
                {
                    //delete the command we just added
                    List<Int32> deleteList = new List<Int32>();
                    deleteList.Add(cmdid);
                    dmCommand dmCom = new dmCommand();
                    dmCom.DeleteCommands(deleteList);
                }

                throw new CommandException(11712, string.Format("Failed to schedule commands {0} ", schedResp.errorMessage));
            }
            else
            {
                //success
                GlobalInitializer.getLogger().DebugLvl("ScheduleCommands", 2, "Successfully scheduled command {0} with task {1}", cmdid, taskId);
                if (opType != CommonMsg.OperationType.OPERATION_EXECUTE)
                {
                    dmCommand dmCom = new dmCommand();
                    dmCom.UpdateScheduledTaskId(cmdid, schOptions == null ? 0 : taskId);
                }
            }
        }

        /// <summary>
        /// Decodes command-list XML and returns null for empty input; callers check the XML first
        /// and then take cmds[0] directly.
        /// </summary>
        private DM2ContentIndexingMsg.DM2CmdInfoList ProcessCmdListResponse(string xml)
        {

            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            GlobalInitializer.getLogger().DebugLvl("ProcessCmdListResponse", 5, "GetCommand Returns {0} ", xml);


            DM2ContentIndexingMsg.DM2CmdInfoList cmds = new DM2ContentIndexingMsg.DM2CmdInfoList();
            cmds = XMLDecoder.ReadXml(xml, (object)cmds) as DM2ContentIndexingMsg.DM2CmdInfoList;
            return cmds;

        }

        /// <summary>
        /// Writes one audit entry naming the command and the operation type, after the operation
        /// itself has completed.
        /// </summary>
        private void AuditCommandAction(CvEntitiesMsg.UserEntity userInfo, string cmdName, CommonMsg.OperationType type)
        {
            try
            {
                Audit auditHelper = new Audit();
                auditHelper.commandAudit(userInfo, type, cmdName);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("AuditCommandaction", ex);
                //swallow this exception since we dont want to fail operation just because auditing is failed
            }
        }

        /// <summary>
        /// Connects with the caller's login token and sends the XML to clients. A failed connection
        /// throws 11732, which ExecuteCommand does not count as a failure; empty XML connects but
        /// sends nothing; any other exception is logged and rethrown as 11733 carrying its message.
        /// </summary>
        private void NotifyClients(string xml, string loginToken)
        {
            try
            {
                CommandClient cmdClient = new CommandClient();

                //No point in calling this if we dont have connection    
                if (!cmdClient.Connect(loginToken))
                {
                    GlobalInitializer.getLogger().DebugLvl("NotifyClients", 1, "Failed to find any active RTCServer.. Not notifying clients about new command");
                    throw new CommandException(11732, "Failed to find any active RTCServer");
                }
                
                //Create a command stream here from the cmdIds and send it to client
                if (!String.IsNullOrEmpty(xml))
                {
                    GlobalInitializer.getLogger().DebugLvl("NotifyClients", 3, "Notifying clients about new commands! {0}" , xml);
                    cmdClient.Send(loginToken, xml);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("NotifyClients", 3, "No commands specified in list. Not notifing clients about new commands");
                }
            }
            catch (CommandException)
            {
                // Rethrown as is so the 11732 code survives; without this clause the general
                // handler below would rewrap it as 11733.
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("NotifyClients", ex);
                throw new CommandException(11733, ex.Message);
            }
        }

        #endregion
    }
}
