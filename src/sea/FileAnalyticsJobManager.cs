/*
 * Builds file analytics indexing jobs for one datasource, scoped to a client or a client group,
 * and uses the launch, start and stop logic of the base crawl job managers. The constructor
 * validates input the same way as the V2 manager, then sets the FILE_ANALYTICS_ONLY crawl type
 * before calling Initialize. Each call to FormCIJobTaskRequest reads a stream limit from a global
 * parameter. For a client group, it also writes this datasource id into the Indexing datasource id
 * property of every member client that has none. It then returns an INDEXING admin task carrying
 * the entity, stream limit, re-analysis flag and index server.
 */
using AppMsg;
using CvAppManagerMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static CvAppManagerMsg.ScheduleConstants;
using com.pelvevel.biz.Ediscovery;
using DM2WebDB.OConst;

namespace com.pelvevel.biz.sea
{
    public class FileAnalyticsJobManager : BackedUpDatasourceCrawlJobManager
    {
        public FileAnalyticsJobManager(int userId, int datasourceId, int localeId, PlanConfig planConfig,
            Int32 entityId, CvEntitiesMsg.EntityType entityType, List<Int32> subclientIdList) : base(userId, datasourceId, localeId)
        {
            // The user, datasource and locale ids have already been checked by the base
            // constructor; a non-positive entity id fails with code 10552.
            if (entityId <= 0)
            {
                throw new DM2WebLib.CustomException(10552, 
                    String.Format("Invalid client Id input: [{0}] for this datasource: [{1}]", entityId, datasourceId));
            }
            
            // Only a client group may omit subclients. A null or empty list for any other entity
            // type throws 11530.
            if (entityType != CvEntitiesMsg.EntityType.CLIENT_GROUP)
            {
                if (!(subclientIdList?.Count > 0))
                {
                    throw new DM2WebLib.CustomException(11530,
                        String.Format("Empty subclient Ids input for this datasource: [{0}]", datasourceId));
                }
            }

            _propNames = new List<string>() { "pseudoclientid", "clientgroupid" };
            // Apart from this crawl type, the constructor assigns the same values as
            // BackedUpV2DatasourceCrawlJobManager.
            crawlType = DCubeCrawlType.FILE_ANALYTICS_ONLY;
            _status = InputStatus.ClientIdAndSubClientIdGiven;
            _entityId = entityId;
            _entityType = entityType;
            _subIds = subclientIdList;
            Initialize(planConfig);
        }

        protected override TMMsgMsg.CreateTaskReq FormCIJobTaskRequest()
        {
            // Lift up default concurrent value
            dmGlobalParam param = new dmGlobalParam();
            int ciLimit = 10;
            // The stream limit stays 10 when the global parameter is absent. A present value is
            // cast to string and parsed, so a non-string value throws InvalidCastException and a
            // non-numeric one throws FormatException. For example, "4" gives maxNumberOfStreams 4.
            object value = param.GetGlobalParam("ActivateJobsMaximunNumberOfStreams");
            if (value == null)
            {
                ciLimit = 10;
            }
            else
            {
                ciLimit = int.Parse((string)value);
            }
            // build up
            TMMsgMsg.CreateTaskReq taskRequest = new TMMsgMsg.CreateTaskReq();
            // Only a client group triggers the membership lookup and property writes below; a
            // CLIENT entity goes straight to building the task.
            if (GetEntityType() == CvEntitiesMsg.EntityType.CLIENT_GROUP)
            {
                // get all clients related with this client group
                GetEntityHierarchyResponse getClientsResponse = new GetEntityHierarchyResponse();
                getClientsResponse.entity = new List<CvEntitiesMsg.GenericEntity>();
                // Asks for the entities associated with this group id, on behalf of this user and
                // locale. The request is sent as an XML-encoded message.
                GetAssociatedEntities getRequest = new GetAssociatedEntities()
                {
                    entity = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity()
                        { clientGroupId = GetEntityId(), entityType = (int)CvEntitiesMsg.EntityType.CLIENT_GROUP}
                    },
                    processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                    {
                        user = new CvEntitiesMsg.UserEntity()
                        {
                            userId = userId
                        },
                        locale = new CvEntitiesMsg.LocaleEntity()
                        {
                            localeId = localeId
                        },
                    }
                };
                string request = DM2WebLib.XMLHelper.encode(getRequest);
                logger.DebugLvl("EDiscoveryFileSystemBrowseService:GetAssociatedEntities", (int)DM2WebLib.EvDebug1Levels.EV_DEBUG_1_LEVEL10,
                    "Send request to get client group [" + GetEntityId() + "]'s local content: [" + request + "]");
                string response = new DM2WebDB.sea.dbEdiscovery().GetAssociatedEntities(request);
                logger.DebugLvl("EDiscoveryFileSystemBrowseService:GetAssociatedEntities", (int)DM2WebLib.EvDebug1Levels.EV_DEBUG_1_LEVEL10,
                    "Response [" + response + "]");
                GenericResponse genericResponse = new GenericResponse();
                // The XML response is read into genericResponse, whose response list holds the
                // entities associated with the group.
                DM2WebLib.XMLHelper.ReadXml(response, genericResponse);

                // If this client has V3 Indexing datasource id already, no need to update
                List<GenericEntityResponse> genericEntityResponseList = genericResponse?.response;
                // When the list is null, no client is updated, but the task is still built.
                if (genericEntityResponseList != null)
                {
                    foreach (GenericEntityResponse genericEntityResponse in genericEntityResponseList)
                    {
                        // Existing values are kept, and only clients whose property is null or
                        // empty receive this datasource id. This runs whenever the request is
                        // formed, so GetTask and GetTaskInfo also write these properties. Repeated
                        // calls change nothing once every member has a value.
                        if (string.IsNullOrEmpty(new dmClient().getClientPropertyValue(genericEntityResponse.entity.clientId, "Indexing datasource id")))
                        {
                            new dmClient().SetClientProperty(genericEntityResponse.entity.clientId,
                                "Indexing datasource id", datasourceId.ToString());
                        }
                    }
                }
            }

            // Unlike the V2 manager, this request sets skipIdToNameConversion to true.
            taskRequest.processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
            {
                locale = new CvEntitiesMsg.LocaleEntity()
                {
                    _type_ = CvEntitiesMsg.EntityType.LOCALE,
                    localeId = localeId
                },
                formatFlags = new CvEntitiesMsg.PIOutputFormatFlags()
                {
                    ignoreUnknownTags = true,
                    skipIdToNameConversion = true,
                },
                user = new CvEntitiesMsg.UserEntity()
                {
                    userId = userId
                },
            };
            // associations always holds exactly one element: the client for CLIENT, the group for
            // CLIENT_GROUP, and null for any other entity type.
            taskRequest.taskInfo = new TMMsgMsg.TaskInfo
            {
                task = new TMMsgMsg.Task
                {
                    taskFlags = new TMMsgMsg.TaskFlags()
                    {
                        disabled = false,
                        isEdgeDrive = false,
                    },

                    policyType = TMMsgMsg.PolicyType.DATA_PROTECTION,
                    taskType = TMMsgMsg.TaskType.IMMEDIATE,
                    initiatedFrom = TMMsgMsg.InitFromType.COMMCELL_WINFORMS, // webconsole - 2
                    isEditing = false,
                    ownerId = (UInt32)userId,
                },
                associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        GetEntityType() == CvEntitiesMsg.EntityType.CLIENT ? new CvEntitiesMsg.GenericEntity()
                            {
                                clientId = GetEntityId()
                            } :
                        GetEntityType() == CvEntitiesMsg.EntityType.CLIENT_GROUP ? new CvEntitiesMsg.GenericEntity()
                            {
                                clientGroupId = GetEntityId()
                            } : null
                    },

                subTasks = new List<TMMsgMsg.SubTaskInfo>
                    {
                        new TMMsgMsg.SubTaskInfo
                        {
                            // Because useMaximumStreams is false, the explicit ciLimit count is
                            // sent in the auxcopy options in place of the maximum. reanalyze is
                            // true only when CrawlOperation is FULL_START, so the default
                            // INCREMENTAL_START leaves it false. subClientBasedAnalytics is true
                            // here, unlike the V2 request. The index server's client id is taken
                            // from the inherited _indexServer.
                            subTask = new TMMsgMsg.SubTask
                            {
                                subTaskType = TMMsgMsg.SubTaskType.ADMIN,
                                operationType = TMMsgMsg.TaskOperationType.INDEXING
                            },
                            options = new TMMsgMsg.JobOption
                            {
                                backupOpts = new TMMsgMsg.BackupOption
                                {
                                    mediaOpt = new TMMsgMsg.MediaBkpOption
                                    {
                                        auxcopyJobOption = new TMMsgMsg.AuxcopyOption
                                        {
                                            allCopies = true,
                                            useMaximumStreams = false,
                                            maxNumberOfStreams = ciLimit
                                        }
                                    }
                                    
                                },
                                restoreOptions = new TMMsgMsg.RestoreOption
                                {
                                    virtualServerRstOption = new TMMsgMsg.VirtualServerRestoreOption 
                                    { 
                                        isBlockLevelReplication = false 
                                    }
                                },
                                adminOpts = new TMMsgMsg.AdminOption
                                {
                                    contentIndexingOption = new TMMsgMsg.ContentIndexingOption
                                    {
                                        clients = GetEntityType() == CvEntitiesMsg.EntityType.CLIENT? new List<CvEntitiesMsg.ClientEntity>() { new CvEntitiesMsg.ClientEntity() { clientId = GetEntityId() } } : null,
                                        clientGroupEntity = GetEntityType() == CvEntitiesMsg.EntityType.CLIENT_GROUP ? new CvEntitiesMsg.ClientGroupEntity() { clientGroupId = GetEntityId() } : null,
                                        fileAnalytics = false,
                                        subClientBasedAnalytics = true,
                                        reanalyze = (CrawlOperation == StartCrawlOption.FULL_START)? true : false,
                                        idaType = TMMsgMsg.DataType.ALL_FILES,
                                        indexServer = new CvEntitiesMsg.ClientEntity() { clientId = _indexServer.indexServerClientId },
                                        dataSourceId = datasourceId
                                    },
                                },
                            },
                            subTaskOperation = TMMsgMsg.TModifyOperationType.NONE,
                        }
                    },
            };

            return taskRequest;
        }
    }
}
