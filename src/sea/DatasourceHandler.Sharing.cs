/*
 * Grants sharing permissions on response handlers, datasources and app entities by building
 * security-association requests and passing each one to ShareEntities. ShareEntities encodes the
 * request as XML, sends it as the entity-association update message for the logged-in user, and
 * appends the decoded per-entity results to a response list supplied by the caller. SharingHandler
 * and SharingDataSource make more than one ShareEntities call per request, and they add their own
 * 11400 messages to the same list when a call fails. SharingCVApp sends a single Replace call with
 * a fixed permission set. The static members at the end are property-key sets, a counter holder, a
 * state enum, a parallelism bound and an ampersand unescaper.
 */
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB.CommServ;
using DM2WebLib;
using DMGeneric;
using com.pelvevel.biz.common;
using com.pelvevel.biz.sea.DCubeDataContract;
using DCubeInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amib.Threading;
using ServerCommonDef;
using DM2WebLib.Utils;
using QAPI.Constants;
using com.pelvevel.constants;
using WebScaleShared;
using AppMsg;
using QAPI;
using com.pelvevel.biz.sqlconnector;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Shares each response handler named in the request with the users or groups of the first
        /// association. When an Add or Replace grants an activity-report permission, it also shares
        /// the handler's datasource so those users can reach it. Results from every ShareEntities
        /// call, plus any extra failure messages, go into one list that is returned.
        /// </summary>
        public List<GenericEntityResponse> SharingHandler(int loggedInUserId, UpdateSecurityAssociationRequest secReq)
        {
            string function = "DatasourceHandler:SharingHandler";
            List<GenericEntityResponse> genericEntityResponseList = new List<GenericEntityResponse>();
            string responsestring = string.Empty;
            string requestxml = string.Empty;

            DM2WebDB.dmSecurity dmSecrutity = new DM2WebDB.dmSecurity();
            SearchHandler objSearchHandler = new SearchHandler();


            GenericEntityResponse genericEntityResponse = new GenericEntityResponse();
            Associations entityAssociatedForHandler = null;
            SecurityAssociationForEntityList secAssociationHandler = null;
            try
            {
                if (null != secReq)
                {
                    List<GenericEntity> entityAssociatedForHandlerList = new List<GenericEntity>();

                    // Only entities whose entityType is the response-handler resource are kept,
                    // and they are retagged as eDCubeHandler. Every other entity in the request is
                    // ignored here, so a request with no handlers makes no sharing calls.
                    if (null != secReq.entityAssociated && null != secReq.entityAssociated.entity && secReq.entityAssociated.entity.Count > 0)
                    {
                        foreach (GenericEntity responseHandler in secReq.entityAssociated.entity)
                        {
                            if (responseHandler.entityType == (int)global::com.pelvevel.constants.eSecureResource.eResponseHandler)
                            {
                                GenericEntity handlerEntity = new GenericEntity()
                                {
                                    _type_ = EntityType.eDCubeHandler,
                                    entityId = responseHandler.entityId,
                                    entityType = responseHandler.entityType
                                };
                                entityAssociatedForHandlerList.Add(handlerEntity);
                            }
                        }
                    }

                    List<GenericEntity> entityAssociatedUserGroupList = new List<GenericEntity>();
                    List<GenericEntity> entityAssociatedForCategoryPermForHandlerList = new List<GenericEntity>();
                    ListOperationType operationType = ListOperationType.eAssociationNOOP;
                    // Only associations[0] is read, so user groups and category permissions in any
                    // later association are ignored. If the list is missing or empty, the
                    // operation stays NOOP and the handler share goes out with empty user and
                    // permission lists.
                    if (null != secReq.securityAssociations && null != secReq.securityAssociations.associations && secReq.securityAssociations.associations.Count > 0)
                    {
                        entityAssociatedUserGroupList.AddRange(secReq.securityAssociations.associations[0].userOrGroup);
                        entityAssociatedForCategoryPermForHandlerList.AddRange(secReq.securityAssociations.associations[0].properties.categoryPermission.categoriesPermissionList);
                        operationType = secReq.securityAssociations.associationsOperationType;
                    }
                    if (null != entityAssociatedForHandlerList && entityAssociatedForHandlerList.Count > 0)
                    {
                        foreach (GenericEntity entityHandler in entityAssociatedForHandlerList)
                        {
                            int handlerEntityId = entityHandler.entityId;

                            // A fresh single-entity request is built per handler, but all of them
                            // reference the same user/group list and category-permission list
                            // objects.
                            entityAssociatedForHandler = new Associations()
                            {
                                entity = new List<GenericEntity>()
                                {
                                    new GenericEntity()
                                    {
                                        _type_ = EntityType.eDCubeHandler,
                                        entityId = handlerEntityId,
                                        entityType = (int)eSecureResource.eResponseHandler
                                    }
                                }
                            };

                            secAssociationHandler = new SecurityAssociationForEntityList()
                            {
                                associations = new List<SecurityAssociationForEntity>()
                                {
                                    new SecurityAssociationForEntity()
                                    {
                                        userOrGroup = entityAssociatedUserGroupList,
                                        properties = new SecurityAssociationProperties()
                                        {
                                            categoryPermission = new RoleCategoryPermission()
                                            {
                                                categoriesPermissionList = entityAssociatedForCategoryPermForHandlerList
                                            }
                                        }
                                    }
                                },
                                associationsOperationType = operationType,
                                processHiddenPermission = 1
                            };
                            // ShareEntities has already appended its own decoded responses to the
                            // list; on failure, a readable message naming the handler is appended
                            // as well.
                            if (ShareEntities(entityAssociatedForHandler, secAssociationHandler, genericEntityResponseList, loggedInUserId) != (int)Errors.NoErr)
                            {
                                string dsName = string.Empty;
                                // The handler is looked up by id only to get its name for the
                                // message; if the lookup returns nothing, the name in the message
                                // stays empty.
                                SearchHandlerInfoResp resDs = objSearchHandler.GetHandlers(loggedInUserId, 0, handlerEntityId);
                                if (null != resDs && null != resDs.handlerInfos && resDs.handlerInfos.Count > 0)
                                {
                                    dsName = resDs.handlerInfos[0].handlerName;
                                }



                                genericEntityResponse = new GenericEntityResponse()
                                {
                                    errorCode = 11400L,
                                    errorString = string.Format("You do not have sharing permission on [{0}]", dsName)
                                };
                                genericEntityResponseList.Add(genericEntityResponse);
                            }

                            // This step runs after the handler share whether or not that share
                            // succeeded. NOOP and other operation types skip the datasource share
                            // entirely.
                            if ((ListOperationType.eAssociationReplace == operationType || ListOperationType.eAssociationAdd == operationType))
                            {
                                bool flagReportAccess = false;
                                bool flagreportModify = false;
                                // Because of the else-if, one entity sets at most one flag, but
                                // different entities in the list can set both.
                                foreach (GenericEntity genericEntity in entityAssociatedForCategoryPermForHandlerList)
                                {
                                    if (genericEntity.permissionId == (uint)PermissionID.viewActivityReport)
                                        flagReportAccess = true;
                                    else if (genericEntity.permissionId == (uint)PermissionID.runActivityReport)
                                        flagreportModify = true;
                                }

                                // For example, a list holding only viewActivityReport leaves
                                // flagreportModify false. The datasource then gets viewDataSource
                                // alone, while a list that holds runActivityReport gets all three
                                // permissions.
                                if (flagReportAccess || flagreportModify)
                                {
                                    int dataSourceId = 0;
                                    string dsName = string.Empty;
                                    string handlername = string.Empty;
                                    // The handler is looked up a second time, here for its
                                    // datasource id and name plus its own name.
                                    SearchHandlerInfoResp resDs = objSearchHandler.GetHandlers(loggedInUserId, 0, handlerEntityId);
                                    if (null != resDs && null != resDs.handlerInfos && resDs.handlerInfos.Count > 0)
                                    {
                                        dataSourceId = resDs.handlerInfos[0].dataSourceId;
                                        dsName = resDs.handlerInfos[0].dataSourceName;
                                        handlername = resDs.handlerInfos[0].handlerName;
                                    }
                                    // A zero id means the lookup found nothing, and in that case
                                    // no datasource share is attempted.
                                    if (dataSourceId != 0)
                                    {
                                        //DataSource assoc
                                        entityAssociatedForHandler = new Associations()
                                        {
                                            entity = new List<GenericEntity>()
                                            {
                                                new GenericEntity()
                                                {
                                                    _type_ = EntityType.eDataSource,
                                                    seaDataSourceId = dataSourceId
                                                }
                                            }
                                        };


                                        List<CvEntitiesMsg.PermissionEntity> requiredPermissionsEntity;

                                        // The run-report grant implies the view grants, so all
                                        // three are sent together; a view-only grant sends just
                                        // viewDataSource.
                                        if (flagreportModify)
                                        {
                                            requiredPermissionsEntity = new List<CvEntitiesMsg.PermissionEntity>()
                                            {
                                                new CvEntitiesMsg.PermissionEntity()
                                                {
                                                    permissionId = (uint)PermissionID.viewDataSource
                                                },
                                                new CvEntitiesMsg.PermissionEntity()
                                                {
                                                    permissionId = (uint)PermissionID.viewActivityReport
                                                },
                                                new CvEntitiesMsg.PermissionEntity()
                                                {
                                                    permissionId = (uint)PermissionID.runActivityReport
                                                }
                                            };
                                        }
                                        else
                                        {
                                            requiredPermissionsEntity = new List<CvEntitiesMsg.PermissionEntity>()
                                            {
                                                new CvEntitiesMsg.PermissionEntity()
                                                {
                                                    permissionId = (uint)PermissionID.viewDataSource
                                                }
                                            };
                                        }
                                        // The datasource share is always an Add with explicit
                                        // permissions rather than category permissions, so it
                                        // grants access without removing what the users already
                                        // hold on the datasource.
                                        secAssociationHandler = new SecurityAssociationForEntityList()
                                        {
                                            associations = new List<SecurityAssociationForEntity>()
                                            {
                                                new SecurityAssociationForEntity()
                                                {
                                                    userOrGroup = entityAssociatedUserGroupList,
                                                    properties = new SecurityAssociationProperties()
                                                    {
                                                        permissions = requiredPermissionsEntity
                                                    }
                                                }
                                            },
                                            associationsOperationType = ListOperationType.eAssociationAdd,
                                            processHiddenPermission = 1
                                        };
                                        // A failure here is reported as a warning that the handler
                                        // itself was shared but the datasource may still need
                                        // sharing.
                                        if (ShareEntities(entityAssociatedForHandler, secAssociationHandler, genericEntityResponseList, loggedInUserId) != (int)Errors.NoErr)
                                        {
                                            genericEntityResponse = new GenericEntityResponse()
                                            {
                                                errorCode = 11400L,
                                                errorString = string.Format("Handler [{0}] got shared successfully. But some users may not be able to view the handler. Please make sure the datasource [{1}] is also shared.", handlername, dsName)
                                            };
                                            genericEntityResponseList.Add(genericEntityResponse);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends all further processing; it is logged, and the responses
                // gathered before it are still returned.
                LogUtil.getLogger().logException(function, e);
            }
            return genericEntityResponseList;
        }

        /// <summary>
        /// Shares the datasources and response handlers named in the request with all of its
        /// associations. For Add or Replace, it then shares the handlers and also gives
        /// viewDataSource to every datasource listed in each shared datasource's lookupparams
        /// property. The ShareEntities results, plus failure messages for those lookup datasources,
        /// are returned in one list.
        /// </summary>
        public List<GenericEntityResponse> SharingDataSource(int loggedInUserId, UpdateSecurityAssociationRequest secReq)
        {

            string function = "DatasourceHandler:SharingDataSource";
            List<GenericEntityResponse> genericEntityResponseList = new List<GenericEntityResponse>();
            string responsestring = string.Empty;
            string requestxml = string.Empty;

            DM2WebDB.dmSecurity dmSecrutity = new DM2WebDB.dmSecurity();
            SearchHandler objSearchHandler = new SearchHandler();


            GenericEntityResponse genericEntityResponse = new GenericEntityResponse();
            Associations entityAssociatedForDS = null;
            SecurityAssociationForEntityList secAssociationDS = null;
            try
            {
                if (null != secReq)
                {
                    List<GenericEntity> entityAssociatedForDSList = new List<GenericEntity>();
                    List<GenericEntity> entityAssociatedForHandlerList = new List<GenericEntity>();

                    // The local names are crossed: entityAssociatedForDSList collects handlers
                    // (retagged eDCubeHandler) and entityAssociatedForHandlerList collects
                    // datasources. The entityType test comes first, so an entity flagged as a
                    // response handler lands in the handler bucket whatever its _type_.
                    if (null != secReq.entityAssociated && null != secReq.entityAssociated.entity && secReq.entityAssociated.entity.Count > 0)
                    {
                        foreach (GenericEntity responseDS in secReq.entityAssociated.entity)
                        {
                            if (responseDS.entityType == (int)global::com.pelvevel.constants.eSecureResource.eResponseHandler)
                            {
                                GenericEntity dsEntity = new GenericEntity()
                                {
                                    _type_ = EntityType.eDCubeHandler,
                                    entityId = responseDS.entityId,
                                    entityType = responseDS.entityType
                                };
                                entityAssociatedForDSList.Add(dsEntity);
                            }
                            else if (responseDS._type_ == EntityType.eDataSource)
                            {
                                GenericEntity dsEntity = new GenericEntity()
                                {
                                    _type_ = EntityType.eDataSource,
                                    seaDataSourceId = responseDS.seaDataSourceId
                                };
                                entityAssociatedForHandlerList.Add(dsEntity);
                            }
                        }
                    }

                    List<SecurityAssociationForEntity> entityAssociatedUserGroupList = new List<SecurityAssociationForEntity>();
                    List<GenericEntity> entityAssociatedForCategoryPermForDSList = new List<GenericEntity>();
                    List<GenericEntity> userOrGroupList = new List<GenericEntity>();
                    ListOperationType operationType = ListOperationType.eAssociationNOOP;
                    // This extra permission is appended to category-permission lists before the
                    // handlers are shared.
                    GenericEntity viewDsUserPermission = new GenericEntity()
                    {
                        permissionId = (uint)PermissionID.viewDataSourceUsers
                    };
                    // A NOOP in the request leaves operationType at its NOOP default, which later
                    // skips everything after the datasource share.
                    if (null != secReq.securityAssociations && null != secReq.securityAssociations.associationsOperationType && ListOperationType.eAssociationNOOP != secReq.securityAssociations.associationsOperationType)
                    {
                        operationType = secReq.securityAssociations.associationsOperationType;
                    }
                    if (null != secReq.securityAssociations && null != secReq.securityAssociations.associations && secReq.securityAssociations.associations.Count > 0)
                    {
                        // Unlike SharingHandler, every association is passed through, and the list
                        // is the request's own object rather than a copy, so edits below change
                        // the caller's request.
                        entityAssociatedUserGroupList = secReq.securityAssociations.associations;

                    }
                    if ((null != entityAssociatedForHandlerList && entityAssociatedForHandlerList.Count > 0) || (null != entityAssociatedForDSList && entityAssociatedForDSList.Count > 0))
                    {


                        entityAssociatedForDS = new Associations()
                        {
                            entity = entityAssociatedForHandlerList
                        };

                        secAssociationDS = new SecurityAssociationForEntityList()
                        {
                            associations = entityAssociatedUserGroupList,
                            associationsOperationType = operationType,
                            processHiddenPermission = 1
                        };


                        // The datasource share runs for any operation type, including NOOP, and
                        // its return code is not checked here; failures surface only through the
                        // entries ShareEntities appends.
                        if (entityAssociatedForHandlerList.Count > 0)
                            ShareEntities(entityAssociatedForDS, secAssociationDS, genericEntityResponseList, loggedInUserId);

                        // Everything from here on (handler share and lookup datasources) happens
                        // only for Replace or Add.
                        if ((ListOperationType.eAssociationReplace == operationType || ListOperationType.eAssociationAdd == operationType))
                        {
                            // This loop runs after the datasource request was already encoded and
                            // sent, so the added permission reaches only the handler share that
                            // follows.
                            foreach (SecurityAssociationForEntity SecAssoc in entityAssociatedUserGroupList)
                            {
                                if (SecAssoc.properties != null && SecAssoc.properties.categoryPermission != null)
                                {
                                    RoleCategoryPermission RCPAssoc = SecAssoc.properties.categoryPermission;
                                    if (null != RCPAssoc.categoriesPermissionList && RCPAssoc.categoriesPermissionList.Count > 0)
                                    {
                                        // The permission is added only when the category list
                                        // already has entries, so an association with no category
                                        // permissions stays empty.
                                        RCPAssoc.categoriesPermissionList.Add(viewDsUserPermission);
                                    }
                                }
                                if (SecAssoc.userOrGroup != null)
                                {
                                    // User/group entries from all associations are merged into one
                                    // flat list with no de-duplication; it is used for the
                                    // lookup-datasource grants.
                                    userOrGroupList.AddRange(SecAssoc.userOrGroup);

                                }

                            }


                            // Handlers are shared with the same associations and operation type as
                            // the datasources, now carrying the added viewDataSourceUsers
                            // permission.
                            if (null != entityAssociatedForDSList && entityAssociatedForDSList.Count > 0)
                            {
                                entityAssociatedForDS = new Associations()
                                {
                                    entity = entityAssociatedForDSList
                                };

                                secAssociationDS = new SecurityAssociationForEntityList()
                                {
                                    associations = entityAssociatedUserGroupList,
                                    associationsOperationType = operationType,
                                    processHiddenPermission = 1
                                };
                                ShareEntities(entityAssociatedForDS, secAssociationDS, genericEntityResponseList, loggedInUserId);
                            }
                            if (null != entityAssociatedForHandlerList && entityAssociatedForHandlerList.Count > 0)
                            {
                                // For each datasource shared above, its lookupparams property is
                                // read, and the datasource ids listed there receive view access as
                                // well.
                                foreach (GenericEntity entityDSEntity in entityAssociatedForHandlerList)
                                {
                                    int dataSourceId = entityDSEntity.seaDataSourceId;


                                    List<string> groupNames = new List<string> { "lookupparams" };
                                    // If the property is absent, no lookup datasources are found
                                    // for that datasource and nothing more is sent for it.
                                    Dictionary<string, string> groupProps = GetDataSourceProperties(dataSourceId, groupNames);
                                    string lookupparamsValues = string.Empty;
                                    List<int> hierarchylist = new List<int>();
                                    if (groupProps != null && groupProps.ContainsKey("lookupparams"))
                                    {
                                        string lookupparams = groupProps["lookupparams"];
                                        JArray sourceJsonObj = new JArray();

                                        // lookupparams is parsed as a JSON array, and non-object
                                        // elements are skipped. If the text is not a valid array,
                                        // parsing throws and the outer catch ends the whole
                                        // method.
                                        foreach (JObject jsonObj in JArray.Parse(lookupparams).Children<JObject>())
                                        {
                                            // A missing type reads as empty and is skipped; a
                                            // missing value reads as 0. For example,
                                            // [{"type":"datasource","value":7},{"type":"x","value":3}]
                                            // yields the single id 7.
                                            string type = (string)(jsonObj["type"] ?? string.Empty);
                                            int value = (int)(jsonObj["value"] ?? 0);
                                            if (type == "datasource")
                                            {
                                                hierarchylist.Add(value);
                                            }
                                        }
                                    }
                                    if (hierarchylist.Any())
                                    {

                                        foreach (int ids in hierarchylist)
                                        {
                                            // Each lookup datasource gets its own request, which
                                            // adds viewDataSource for the merged user/group list.
                                            entityAssociatedForDS = new Associations()
                                            {
                                                entity = new List<GenericEntity>()
                                        {
                                            new GenericEntity()
                                            {
                                                _type_ = EntityType.eDataSource,
                                                seaDataSourceId = ids
                                            }
                                        }
                                            };


                                            // Add is used regardless of the request's operation,
                                            // so existing access on these lookup datasources is
                                            // kept.
                                            secAssociationDS = new SecurityAssociationForEntityList()
                                            {
                                                associations = new List<SecurityAssociationForEntity>()
                                        {
                                            new SecurityAssociationForEntity()
                                            {
                                                userOrGroup = userOrGroupList,
                                                properties = new SecurityAssociationProperties()
                                                {
                                                    permissions = new List<CvEntitiesMsg.PermissionEntity>() {
                                                            new CvEntitiesMsg.PermissionEntity()
                                                        {
                                                            permissionId = (uint)PermissionID.viewDataSource
                                                        }}
                                                }
                                            }
                                        },
                                                associationsOperationType = ListOperationType.eAssociationAdd,
                                                processHiddenPermission = 1
                                            };
                                            if (ShareEntities(entityAssociatedForDS, secAssociationDS, genericEntityResponseList, loggedInUserId) != (int)Errors.NoErr)
                                            {
                                                string handlername = string.Empty;
                                                string dsName = string.Empty;

                                                // The datasource name is looked up only to build the
                                                // failure message; a missing name leaves it empty.
                                                DataSourceInfo myChannel = GetDataSourceInfo(loggedInUserId, ids);
                                                if (null != myChannel && null != myChannel.dataSourceName)
                                                {
                                                    dsName = myChannel.dataSourceName;
                                                }
                                                genericEntityResponse = new GenericEntityResponse()
                                                {
                                                    errorCode = 11400L,
                                                    errorString = string.Format("You do not have sharing permission on [{0}]", dsName)
                                                };
                                                genericEntityResponseList.Add(genericEntityResponse);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and the responses already gathered are returned; no error
                // entry is added here.
                LogUtil.getLogger().logException(function, e);
            }
            return genericEntityResponseList;
        }
        /// <summary>
        /// Shares the app entities in the request with the users or groups of the first
        /// association, using a fixed permission set. The request's own permissions and operation
        /// type are not used. A single ShareEntities call sends everything, and its decoded
        /// responses are returned.
        /// </summary>
        public List<GenericEntityResponse> SharingCVApp(int loggedInUserId, UpdateSecurityAssociationRequest secReq)
        {

            string function = "DatasourceHandler:SharingCVApp";
            List<GenericEntityResponse> genericEntityResponseList = new List<GenericEntityResponse>();
            string responsestring = string.Empty;
            string requestxml = string.Empty;

            DM2WebDB.dmSecurity dmSecrutity = new DM2WebDB.dmSecurity();
            SearchHandler objSearchHandler = new SearchHandler();


            GenericEntityResponse genericEntityResponse = new GenericEntityResponse();
            Associations entityAssociatedForCVApp = null;
            SecurityAssociationForEntityList secAssociationCVApp = null;
            try
            {
                if (null != secReq)
                {
                    List<GenericEntity> entityAssociatedForCVAppList = new List<GenericEntity>();

                    if (null != secReq.entityAssociated && null != secReq.entityAssociated.entity && secReq.entityAssociated.entity.Count > 0)
                    {
                        foreach (GenericEntity responseCVApp in secReq.entityAssociated.entity)
                        {
                            // Only entities flagged with the app resource type are kept, and they
                            // are tagged eDCubeHandler for the request.
                            if (responseCVApp.entityType == (int)global::com.pelvevel.constants.eSecureResource.eEntityCVApp)
                            {
                                GenericEntity CVAppEntity = new GenericEntity()
                                {
                                    _type_ = EntityType.eDCubeHandler,
                                    entityId = responseCVApp.entityId,
                                    entityType = responseCVApp.entityType
                                };
                                entityAssociatedForCVAppList.Add(CVAppEntity);
                            }
                        }
                    }

                    List<GenericEntity> entityAssociatedUserGroupList = new List<GenericEntity>();
                    // As in SharingHandler, only associations[0] supplies users and groups, here
                    // with a null check on userOrGroup.
                    if (null != secReq.securityAssociations && null != secReq.securityAssociations.associations && secReq.securityAssociations.associations.Count > 0)
                    {
                        if (null != secReq.securityAssociations.associations[0].userOrGroup)
                        {
                            entityAssociatedUserGroupList.AddRange(secReq.securityAssociations.associations[0].userOrGroup);
                        }

                    }

                    entityAssociatedForCVApp = new Associations()
                    {
                        entity = entityAssociatedForCVAppList
                    };


                    // The permission list is fixed here, and the operation is always Replace, so
                    // the users' permissions on these entities become exactly this set with
                    // isAllowed true.
                    secAssociationCVApp = new SecurityAssociationForEntityList()
                    {
                        associations = new List<SecurityAssociationForEntity>()
                        {
                            new SecurityAssociationForEntity()
                            {
                                userOrGroup = entityAssociatedUserGroupList,
                                properties = new SecurityAssociationProperties()
                                {
                                    permissions = new List<CvEntitiesMsg.PermissionEntity>()
                                    {
                                        new CvEntitiesMsg.PermissionEntity() { permissionId = (uint)PermissionID.crArchive },
                                        new CvEntitiesMsg.PermissionEntity() { permissionId = (uint)PermissionID.deleteArchivedData },
                                        new CvEntitiesMsg.PermissionEntity() { permissionId = 113u },
                                        new CvEntitiesMsg.PermissionEntity() { permissionId = (uint)PermissionID.restoreRecalledData }
                                    },
                                    isAllowed = true
                                }
                            }
                        },
                        associationsOperationType = ListOperationType.eAssociationReplace,
                        processHiddenPermission = 1
                    };

                    // This call runs even when no app entity was found, sending a request with an
                    // empty entity list; its return code is ignored.
                    ShareEntities(entityAssociatedForCVApp, secAssociationCVApp, genericEntityResponseList, loggedInUserId);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(function, e);
                // Unlike the other two sharing methods, an exception discards any gathered
                // responses and returns one generic failure entry instead.
                genericEntityResponseList = new List<GenericEntityResponse>()
                {
                     new GenericEntityResponse()
                    {
                        errorCode = (long)QAPIBizError.UNKNOWN_ERROR,
                        errorString = "Failed to update security associations."
                    }
                };

            }
            return genericEntityResponseList;
        }


        /// <summary>
        /// Sends one security-association update and appends the per-entity results to genericResp.
        /// It returns the error code from the XML dispatch, so the caller can tell success, which
        /// is Errors.NoErr, from failure.
        /// </summary>
        public int ShareEntities(Associations entityAssociated, SecurityAssociationForEntityList securityAssociations, List<GenericEntityResponse> genericResp, int loggedInUserId)
        {
            string function = "DatasourceHandler:ShareEntities";
            int error = 0;
            string responsestring = string.Empty;
            string requestxml = string.Empty;
            GenericResponse response = new GenericResponse()
            {
                response = new List<GenericEntityResponse>()
            };

            // The associations and the entity list are wrapped together in one
            // UpdateSecurityAssociationRequest and encoded as XML.
            requestxml = XMLHelper.encode(new UpdateSecurityAssociationRequest()
            {
                entityAssociated = entityAssociated,
                securityAssociations = securityAssociations
            });
            LogUtil.getLogger().DebugLvl(function, 2, "Request to updateSecurity: " + requestxml);

            // requestxml and responsestring are both passed by reference, and the user id is cast
            // to uint for the call.
            error = XMLHandler.HandleXMLReq((uint)loggedInUserId, 0, (uint)WAPIMSg.eAPIMsgTable.AC_UPDT_ENTITY_ASSC, ref requestxml, ref responsestring);

            LogUtil.getLogger().DebugLvl(function, 2, "Response from updateSecurity: " + requestxml);
            // On failure, a GenericResponse holding the error code and the handler's response text
            // is encoded back into requestxml, so the decode below works on that text.
            if (error != (int)Errors.NoErr)
            {
                response.response.Add(new GenericEntityResponse()
                {
                    errorCode = error,
                    errorString = responsestring
                });
                requestxml = XMLHelper.encode(response);
            }
            // On success, the decode reads whatever requestxml holds after the dispatch, since the
            // call could have rewritten it by reference.
            XmlManagedMsg.XMLDecoder.ReadXml(requestxml.ToString(), response);
            // Entries are appended to the caller's list, never replacing it, which is how the
            // sharing methods gather results from several calls.
            genericResp.AddRange(response.response);
            return error;
        }

        /// <summary>
        /// Fixed property keys shared by every instance; List.Contains on these uses ordinal,
        /// case-sensitive matching.
        /// </summary>
        private static List<string> notRequiredList = new List<string>() { "payload", "caconfig", "httpAuthConfig", "dswebhookconfig" };

        /// <summary>
        /// Static set of property keys; the default HashSet&lt;string&gt; comparer is
        /// case-sensitive, so "Password" would not match "password".
        /// </summary>
        private static HashSet<string> cvencryptRequiredProperties = new HashSet<string>()
        { "password", "securityToken", "httpAuthConfig", "authInputs","dswebhookconfig", "consumerSecret", "accessToken",
                "accessTokenSecret", "appSecret"};

        /// <summary>
        /// A second static, case-sensitive key set, separate from the one above, with "password"
        /// present in both.
        /// </summary>
        private static HashSet<string> cvencryptRequiredAuthPropertiesForDB = new HashSet<string>()
        { "password", "apiSecret", "token", "refreshToken","authorizationHeader","tokenSecret"};

        /// <summary>
        /// Six long counters that start at zero; the fields are public so callers update them
        /// directly.
        /// </summary>
        private class JobStatusCounts
        {
            public long successCounts = 0;
            public long failedCounts = 0;
            public long accessDeniedCounts = 0;
            public long eeSuccessCounts = 0;
            public long eeFailedCounts = 0;
            public long eePartialCounts = 0;
        }

        /// <summary>
        /// With default numbering, success is 0, failed is 1 and partial is 2.
        /// </summary>
        private enum EEState { success, failed, partial };



        /// <summary>
        /// Evaluated once when the type initializes: at least 4, otherwise the processor count, so
        /// 2 cores give 4 and 16 cores give 16.
        /// </summary>
        public static int MaxParallelism { get; } = Math.Max(4, Environment.ProcessorCount);

        /// <summary>
        /// Returns null for null input. Replace makes a single pass, so "&amp;amp;amp;" becomes
        /// "&amp;amp;" and not "&amp;", and other XML entities are left as they are.
        /// </summary>
        internal static string UnescapeAmpersand(string xmlReq)
        {
            return xmlReq?.Replace("&amp;", "&");
        }
    }
}
