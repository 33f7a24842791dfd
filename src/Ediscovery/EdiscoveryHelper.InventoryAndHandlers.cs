/*
 * Manages eDiscovery inventories through several stages. It shares datasources by adding linked
 * datasources to a sharing request and rewriting its permission list. It creates an inventory
 * datasource with a combined schema and a fixed set of saved search handlers, and deletes
 * inventories together with their linked datasources and any audit-core data. It also builds a
 * cached set of unsaved handler templates for supported server types and reads file-system assets
 * through an inventory's default handler. Handler creation and supported-server templates build
 * matching filters, so the app type and InstanceType values used in one usually need the same
 * change in the other.
 */
using AppMsg;
using ApiMsg;
using com.pelvevel.biz.http;
using com.pelvevel.biz.sea;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using EVGuiMsg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XmlManagedMsg;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        #region "Sharing"
        /// <summary>
        /// Expands a share request before passing it on: it adds every linked datasource of the
        /// first entity, then maps each user or group's permissions to the capabilities those
        /// datasources expect. It returns DatasourceHandler's result, or an empty list when the
        /// request has no first entity.
        /// </summary>
        public List<GenericEntityResponse> ShareEDiscoveryDatasources(UpdateSecurityAssociationRequest requestBody)
        {
            List<GenericEntityResponse> response = new List<GenericEntityResponse>();
            try
            {
                // An empty but non-null entity list makes the [0] index throw; the catch below
                // logs it and rethrows it as a plain Exception.
                if (requestBody?.entityAssociated?.entity?[0] != null)
                {
                    // The linked datasources are read from the eDiscovery metadata of the first
                    // entity only; later entities in the request add nothing here.
                    ediscoveryMetadata metadata = GetDataSourceEdiscoveryProperty(requestBody.entityAssociated.entity[0].seaDataSourceId);
                    if (metadata?.associatedDatasource != null )
                    {
                        foreach (var ediscoveryDS in metadata.associatedDatasource)
                        {
                            // Entries with a datasourceId of zero or less are skipped, so they are
                            // never shared.
                            if(ediscoveryDS.datasourceId > 0)
                            {
                                GenericEntity entity = new GenericEntity
                                {
                                    _type_ = EntityType.App_InventoryManager,
                                    seaDataSourceId = ediscoveryDS.datasourceId
                                };
                                // This changes the caller's requestBody in place. Each appended
                                // entity is typed App_InventoryManager, whatever type the first
                                // entity had.
                                requestBody.entityAssociated.entity.Add(entity);
                            }
                        }
                    }
                    //Sending different capabilities based on the destription
                    //201	Data Cube View Capability
                    //202	Data Cube Edit Capability
                    //203	Data Cube Delete Capability
                    //204	Data Cube Execute Capability

                    if (requestBody?.securityAssociations?.associations != null)
                    {
                        // An association is rewritten only when it has both a permission list and
                        // a userOrGroup; any other association is sent on unchanged.
                        foreach (var association in requestBody.securityAssociations.associations)
                        {
                            if (association?.properties?.categoryPermission?.categoriesPermissionList != null)
                            {
                                if (association?.userOrGroup != null)
                                {
                                    //OverWrite the existing permission list.
                                    List<GenericEntity> newEntityList = new List<GenericEntity>();
                                    foreach (var genericEntity in association.properties.categoryPermission.categoriesPermissionList)
                                    {
                                        // One input permission can become zero to three entries.
                                        // For example, [CV_VIEW, CV_EDIT] gives 2 + 3 = 5 entries,
                                        // and Data Cube View appears twice because duplicates are
                                        // not removed.
                                        List<GenericEntity> newGenericeEntity = EDiscoveryGetMappingPermissionEntity(genericEntity);
                                        newEntityList.AddRange(newGenericeEntity);
                                    }
                                    // Permissions that the mapping does not support give no
                                    // entries, so they are dropped from the shared request.
                                    association.properties.categoryPermission.categoriesPermissionList = newEntityList;

                                }
                            }
                        }
                    }

                    // Sharing runs as the current UserId with the expanded entity list and the
                    // rewritten permissions.
                    response = new DatasourceHandler().SharingDataSource(this.UserId, requestBody);

                }
            }
            catch (Exception exp)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("EdiscoveryHelper::ShareEDiscoveryDatasources", exp);
                // Only the message is kept for the caller; the full exception, with its type and
                // stack, goes only to the log.
                throw new Exception(exp.Message);
            }
            return response;
        }

        /// <summary>
        /// Maps one permission in both directions. Data cube and inventory permissions become
        /// generic CV capabilities, and generic CV_VIEW and CV_EDIT become sets of data cube
        /// permissions. Every output entry keeps the input's _type_. A null input or an unsupported
        /// id returns an empty list.
        /// </summary>
        public List<GenericEntity> EDiscoveryGetMappingPermissionEntity(GenericEntity inputEntity)
        {

            List<GenericEntity> newEntityList = new List<GenericEntity>();
            /* overwrite the capabilities list */
            if (inputEntity != null)
            {
                uint capabilityID = inputEntity.permissionId;
                switch (capabilityID)
                {
                    // InventoryAdministration is passed through with its id and name unchanged.
                    case (uint)EDiscoveryUtilities.DataCubeInventoryPermissions.InventoryAdministration:
                        {
                            GenericEntity newEntity = new GenericEntity();
                            newEntity.permissionId = (uint)EDiscoveryUtilities.DataCubeInventoryPermissions.InventoryAdministration;
                            newEntity.permissionName = inputEntity.permissionName;
                            newEntity._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity);
                            break;
                        }
                    // Search and data cube execute both collapse to the generic CV_VIEW
                    // capability, named "View".
                    case (uint)EDiscoveryUtilities.DataCubeSearchPermissions.PerformSearch:
                    case (uint)EDiscoveryUtilities.DataCubeEntityPermissions.DataCubeEntityExecute:
                        {
                            GenericEntity newEntity = new GenericEntity();
                            newEntity.permissionId = (uint)Capabilities.CV_VIEW;
                            newEntity.permissionName = "View";
                            newEntity._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity);
                            break;
                        }
                    // Entity edit and delete both collapse to CV_EDIT. The display name is taken
                    // from the string value attached to that enum member.
                    case (uint)EDiscoveryUtilities.EntitySpecificPermissions.EntityPermissionEdit:
                    case (uint)EDiscoveryUtilities.EntitySpecificPermissions.EntityPermissionDelete:
                        {
                            GenericEntity newEntity = new GenericEntity();
                            newEntity.permissionId = (uint)Capabilities.CV_EDIT;
                            // GetStringValue reads the string value attached to CV_EDIT on the
                            // Capabilities type, so this name follows that attribute and not a
                            // literal.
                            newEntity.permissionName = XmlManagedMsg.UtilClass.GetStringValue(typeof(Capabilities), Capabilities.CV_EDIT.ToString());
                            newEntity._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity);
                            break;
                        }
                    // Id 13 is handled exactly like CV_VIEW.
                    case 13:
                    case (uint)Capabilities.CV_VIEW:
                        {
                            // A view capability expands to two data cube permissions, view and
                            // execute, so a viewer can also run the cube.
                            GenericEntity newEntity = new GenericEntity();
                            newEntity.permissionId = (uint)EDiscoveryUtilities.DataCubeEntityPermissions.DataCubeEntityView;
                            newEntity.permissionName = "Data Cube View";
                            newEntity._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity);

                            GenericEntity newEntity2 = new GenericEntity();
                            newEntity2.permissionId = (uint)EDiscoveryUtilities.DataCubeEntityPermissions.DataCubeEntityExecute;
                            newEntity2.permissionName = "Data Cube Execute";
                            newEntity2._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity2);

                            break;
                        }
                    // CV_EDIT expands to three permissions: entity edit, entity delete and data
                    // cube view.
                    case (uint)Capabilities.CV_EDIT:
                        {
                            GenericEntity newEntity = new GenericEntity();
                            newEntity.permissionId = (uint)EDiscoveryUtilities.EntitySpecificPermissions.EntityPermissionEdit;
                            newEntity.permissionName = "Data Cube Edit";
                            newEntity._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity);
                            
                            GenericEntity newEntity2 = new GenericEntity();
                            newEntity2.permissionId = (uint)EDiscoveryUtilities.EntitySpecificPermissions.EntityPermissionDelete;
                            newEntity2.permissionName = "Data Cube Delete";
                            newEntity2._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity2);
                            

                            GenericEntity newEntity3 = new GenericEntity();
                            newEntity3.permissionId = (uint)EDiscoveryUtilities.DataCubeEntityPermissions.DataCubeEntityView;
                            newEntity3.permissionName = "Data Cube View";
                            newEntity3._type_ = inputEntity._type_;
                            newEntityList.Add(newEntity3);

                            break;
                        }
                    // Unsupported ids are only logged at level 1; the empty list returned removes
                    // them from the caller's permission list.
                    default:
                        LogUtil.getLogger().DebugLvl("EdiscoveryHelper::EDiscoveryGetMappingPermissionEntity", 1, "Not supported [{0}].", inputEntity.permissionId);
                        break;
                }
            }
            return newEntityList; 
        }
        #endregion
        #region "CheckExistence"
        /// <summary>
        /// Saves the fixed set of search handlers for a new datasource, one CreateHandler call per
        /// server type, in this order. CreateHandler logs its own failures and returns null, so one
        /// failed handler does not stop the rest. Only exceptions raised here, such as those from
        /// BuildQuery, are logged and rethrown.
        /// </summary>
        public void CreateHandlers(int dataSourceId, string dsName)
        {
            String methodName = "EdiscoveryHelper:CreateHandlers";
            try
            {
                EdiscoveryQueryBuilder qbuilder = new EdiscoveryQueryBuilder();
                LogUtil.getLogger().DebugLvl(methodName, 4, "Creating handlers for datasource [{0}] dsname[{1}]",
                            dataSourceId, dsName);
                // GetSupportedServers builds the file server filter from the same app type list,
                // so the two lists must stay in step.
                System.Collections.Generic.List<string> values = new List<string>{
                    "11", "42", "43", "33", "13", "106", "17", "18",
                    "19", "20", "21", "29", "74", "64", "63", "36"
                };
                // BuildQuery turns the id list into a filter on FIELD_R_APP_TYPE_IDS. The file
                // server handler then inserts that filter into the FILESERVERS_HANDLERFILTER
                // template.
                string query = qbuilder.BuildQuery(FIELD_R_APP_TYPE_IDS, values, false);

                // Only the file server handler uses FileServerHandlerFieldList; every other
                // handler here returns CommonServerHandlerFieldList.
                CreateHandler(dataSourceId, dsName, GET_FILESERVERS, FileServerHandlerFieldList(),
                                        string.Format(FILESERVERS_HANDLERFILTER, query));

                // The client group handler uses a fixed filter constant and has no templated id
                // list.
                CreateHandler(dataSourceId, dsName, GET_CLIENTGROUPS, CommonServerHandlerFieldList(), CLIENTGROUP_HANDLERFILTER);


                /* Get supported child servers */
                values = new List<string>{
                    "4", "16", "70", "81", "2", "22", "23", "80", "104"
                };
                // The SQL handler uses the whole multi-id filter built here. GetSupportedServers'
                // SQL template filters on app type 81 alone, so the two return different sets.
                query = qbuilder.BuildQuery(FIELD_R_APP_TYPE_IDS, values, false);
                CreateHandler(dataSourceId, dsName, GET_SQL_SERVERS, CommonServerHandlerFieldList(), query);

                // HANDLERFILTER takes a field name and one value. Here that gives a filter on
                // FIELD_R_APP_TYPE_IDS equal to 22.
                string filterValue = string.Format(EdiscoveryHelper.HANDLERFILTER, FIELD_R_APP_TYPE_IDS, 22);
                CreateHandler(dataSourceId, dsName, GET_ORACLE_SERVERS, CommonServerHandlerFieldList(), filterValue);

                // Cloud app handlers share one app type and are told apart only by InstanceType:
                // 7, 2 and 1 each get their own handler.
                filterValue = string.Format("r_appTypeIds:{0} AND InstanceType:{1}", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 7);
                CreateHandler(dataSourceId, dsName, GET_ONEDRIVE_SERVERS, CommonServerHandlerFieldList(),
                                        filterValue);

                filterValue = string.Format("r_appTypeIds:{0} AND InstanceType:{1}", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 2);
                CreateHandler(dataSourceId, dsName, GET_GOOGLEDRIVE_SERVERS, CommonServerHandlerFieldList(), filterValue);

                filterValue = string.Format("r_appTypeIds:{0} AND InstanceType:{1}", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 1);
                CreateHandler(dataSourceId, dsName, GET_GMAIL_SERVERS, CommonServerHandlerFieldList(), filterValue);

                // Cloud storage matches any of three InstanceType values ORed together. The same
                // string is built in GetSupportedServers.
                filterValue = string.Format("r_appTypeIds:{0} AND (InstanceType:{1} OR InstanceType:{2} OR InstanceType:{3})",
                    APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 5, 6 /*WASABI*/, 20 /*Aliyun*/);
                CreateHandler(dataSourceId, dsName, GET_CLOUD_STORAGE_SERVERS, CommonServerHandlerFieldList(), filterValue);

                filterValue = string.Format(EdiscoveryHelper.HANDLERFILTER, FIELD_R_APP_TYPE_IDS, 78);
                CreateHandler(dataSourceId, dsName, GET_SHAREPOINTSERVERS, CommonServerHandlerFieldList(), filterValue);

                values = new List<string>{
                    "137"
                };
                // Exchange goes through BuildQuery with a one-item list, while GetSupportedServers
                // formats the same id with HANDLERFILTER.
                query = qbuilder.BuildQuery(FIELD_R_APP_TYPE_IDS, values, false);
                CreateHandler(dataSourceId, dsName, GET_EXCHSERVERS, CommonServerHandlerFieldList(), query);
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(methodName, exp);
                throw new Exception(exp.Message);
            }
        }
        #endregion
        #region "Inventory"
        /// <summary>
        /// Creates the inventory datasource and, only when it gets a positive id, saves its
        /// handlers under the sanitized name. It returns the new id, or -1 when creation or schema
        /// setup fails. Any exception is logged and rethrown as a plain Exception.
        /// </summary>
        public int CreateInventory(InventoryInfo configRequest)
        {
            String methodName = "EdiscoveryHelper:CreateInventory";
            int inventoryId = -1;
            try
            {
                // The same sanitizing is applied inside CreateInventoryDataSource, so the handlers
                // are saved under the same name as the datasource.
                string dsName = EDiscoveryUtilities.RemoveSpecialCharacter(configRequest.inventoryName);
                inventoryId = this.CreateInventoryDataSource(configRequest);
                if (inventoryId > 0)
                {
                    CreateHandlers(inventoryId, dsName);
                    SearchHandler handler = new SearchHandler();
                    // The default handler is fetched only to log its id. When handlerInfos is
                    // non-null, it needs at least one entry or the [0] index throws into the
                    // catch.
                    DCubeDataContract.SearchHandlerInfoResp hinfo = handler.GetDefaultHandler(this.UserId, inventoryId);
                    if (hinfo != null && hinfo.handlerInfos != null)
                    {
                        int handlerId = hinfo.handlerInfos[0].handlerId;
                        LogUtil.getLogger().DebugLvl(methodName, 2, "Saving default handlers id [{0}] to database for datasource [{1}] ",
                                            handlerId, inventoryId);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 1, "No default handlers for datasource [{0}] ", inventoryId);
                    }
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(methodName, exp);
                throw new Exception(exp.Message);
            }
            return inventoryId;
        }

        /// <summary>
        /// Create inventory datasource
        /// </summary>
        /// <param name="configRequest"></param>
        /// <returns></returns>
        private int CreateInventoryDataSource(InventoryInfo configRequest)
        {
            // Runs a fixed sequence: an existence check, datasource creation, schema update and
            // eDiscovery configuration. A failed schema update deletes the new datasource and
            // returns -1. A name that already exists throws. An empty sanitized name returns -1
            // without creating anything.
            String methodName = "EdiscoveryHelper:CreateInventoryDataSource";
            int inventoryId = -1;
            try
            {
                // Remove spaces from name
                string dsName = EDiscoveryUtilities.RemoveSpecialCharacter(configRequest.inventoryName);
                int coreId = 0;
                // The existence check uses the sanitized name, the same name that CreateDataSource
                // registers.
                int ret = CheckIfExists(dsName, SEDSType.eDiscovery_Inventory, ref coreId);
                if (ret > 0)
                {
                    // The thrown message shows the name as the user entered it, not the sanitized
                    // form. The catch below logs this exception and rethrows it.
                    throw new Exception(string.Format("Inventory [{0}] already exists.", configRequest.inventoryName));
                }

                // A name that is empty or whitespace after sanitizing creates nothing and leaves
                // inventoryId at -1.
                if (!string.IsNullOrWhiteSpace(dsName))
                {
                    // The raw inventoryName is passed in both display-name positions, while the
                    // sanitized dsName is the datasource key. coreId is passed by ref and is used
                    // for the schema request below.
                    inventoryId = CreateDataSource(dsName, SEDSType.eDiscovery_Inventory, null, ref coreId, configRequest.inventoryName,
                        configRequest.inventoryName);

                    if (inventoryId > 0)
                    {
                        // Set schema
                        ManageSchemaReq req = new ManageSchemaReq()
                        {
                            datasourceId = inventoryId,
                            coreId = coreId,
                            schema = new CVSchema()
                            {
                                schemaFields = GetClientFields()
                            },
                        };
                        // The schema combines the client fields with the user, LDAP and inventory
                        // fields, appended to the list that GetClientFields returned, in that
                        // order.
                        req.schema.schemaFields.AddRange(GetUsersFields());
                        req.schema.schemaFields.AddRange(GetLDAPFields());
                        req.schema.schemaFields.AddRange(GetInventoryFields());
                        // Any non-zero result counts as failure. The datasource is then deleted
                        // and -1 returned, so CreateInventory does not create handlers for a
                        // datasource without a schema.
                        int result = UpdateSchema(req);
                        if (result != 0)
                        {
                            LogUtil.getLogger().DebugLvl(methodName, 1, "Error while updating schema , datasource [{0}]", inventoryId);
                            DeleteDatasource(inventoryId);
                            inventoryId = -1;
                        }
                        else
                        {
                            if (inventoryId > 0)
                            {
                                // Configuration runs only after the schema has been applied, and
                                // is given the inventory type and a false flag.
                                ConfigEDiscoveryDatasource(inventoryId, SEDSType.eDiscovery_Inventory, false);
                            }
                            LogUtil.getLogger().DebugLvl(methodName, 4, "Successfully created schema , datasource [{0}]", inventoryId);
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 1, "Error while creating inventory datasource");
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(methodName, 1, "dsName is empty");
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(methodName, exp);
                throw new Exception(exp.Message);
            }
            return inventoryId;
        }

        /// <summary>
        /// Deletes datasource
        /// </summary>
        /// <param name="datasourceId"></param>
        public void DeleteDatasource(int datasourceId)
        {
            // Deletes a datasource and, when file monitoring was enabled on it, also clears its
            // audit-core data and its file monitor properties. Failures are logged and never
            // thrown, so callers cannot tell whether the delete succeeded.
            string methodName = "EdiscoveryHelper:DeleteDatasource";
            DatasourceHandler dsHandler = new DatasourceHandler();
            // The monitoring properties are read before the delete so the cleanup below can still
            // use them after the datasource is gone.
            Dictionary<string, string> properties = dsHandler.GetDataSourceProperties(datasourceId, new List<string> { PROPERTY_ENABLE_MONITORING, "subclientid", PROPERTY_ACCES_NODE_CLIENT_ID, AUDIT_SERVER_INFO });
            LogUtil.getLogger().DebugLvl(methodName, 10, "Deleting datasource[{0}]", datasourceId);

            // Update can delete
            UpdatePropertyForDatasource(datasourceId, "candelete", true.ToString());
            // The call runs as the current UserId with 0 and true as its last arguments. A
            // returned error with errorCode greater than 0 is logged and ends the method with no
            // cleanup.
            Error error = dsHandler.DeleteDatasource(UserId, datasourceId, 0, true);
            if (error != null && error.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl(methodName, 1, "Error while deleting datasource[{0}] , errorMsg [{1}]",
                    datasourceId, error.errLogMessage);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 4, "Deleted inventory datasource[{0}]", datasourceId);
                string filemonitoring;
                // Cleanup runs only after a successful delete and only when enablemonitoring
                // equals "true", compared without case, so "TRUE" also counts.
                if (properties != null && properties.Count > 0 && properties.TryGetValue(PROPERTY_ENABLE_MONITORING, out filemonitoring))
                {
                    if (!string.IsNullOrEmpty(filemonitoring) && string.Equals(filemonitoring, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 2, "File monitoring for datasource is enabled");
                        string subclientId = "";
                        if (properties.TryGetValue("subclientid", out subclientId))
                        {
                            string accessNodeClientId = "";
                            if (properties.TryGetValue(PROPERTY_ACCES_NODE_CLIENT_ID, out accessNodeClientId))
                            {
                                string auditServerInfo = "";
                                // The audit-core delete needs the audit server info, the subclient
                                // id and the access node id. File monitor handling needs only the
                                // subclient and access node ids, so it still runs when the audit
                                // info is missing.
                                if (properties.TryGetValue(AUDIT_SERVER_INFO, out auditServerInfo))
                                {
                                    DeleteAuditCoreData(auditServerInfo, subclientId);
                                }
                                else
                                {
                                    LogUtil.getLogger().DebugLvl(methodName, 1, string.Format("Delete AuditCore did not happen as auditServerInfo property was not found for datasource, [{0}] ", datasourceId));
                                }
                                HandleFileMonitorPropsForDSDelete(datasourceId, subclientId, accessNodeClientId);
                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl(methodName, 1, string.Format("Delete AuditCore and Submit token did not happen as accessNodeCientId property was not found for datasource, [{0}] ", datasourceId));
                            }
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(methodName, 1, string.Format("Delete AuditCore and Submit token did not happen as subclientId property was not found for datasource, [{0}] ", datasourceId));
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 1, string.Format("Handle file monitoring props was not called as enablemonitoring property is false or empty for datasource, [{0}] ", datasourceId));

                    }
                }
            }
        }

        /// <summary>
        /// Reads the XML-serialized AuditServerInfo and posts a Solr delete-by-query for this
        /// subclient's records, with commit=true so the removal takes effect at once. Any error is
        /// logged at level 1 and not rethrown.
        /// </summary>
        private void DeleteAuditCoreData(string strAuditServerInfo, string subclientId)
        {
            string methodName = "EdiscoveryHelper:DeleteAuditCoreData";
            try
            {
                
                AuditServerInfo auditServerInfo = new AuditServerInfo();
                XmlManagedMsg.XMLDecoder.Unserialize(strAuditServerInfo, auditServerInfo);
                // For subclientId "57", the body is
                // <delete><query>ApplicationId:57</query></delete>.
                string deleteAuditLogCmd = string.Format("<delete><query>ApplicationId:{0}</query></delete>", subclientId);
                // The URL is the Solr base URL for the cloud and client, then "/", then the audit
                // core name, then "/update?commit=true". A null client uses client id 0.
                string url = global::com.pelvevel.biz.sea.SEACommonUtils.GetSolrBaseUrl(auditServerInfo.cloudId, auditServerInfo.client?.clientId ?? 0) + "/" + auditServerInfo.auditCoreName + "" + "/update?commit=true";
                LogUtil.getLogger().DebugLvl(methodName, 2, " AuditCore URL : [{0}]", url);
                LogUtil.getLogger().DebugLvl(methodName, 2, " Delete AuditCore Query: [{0}]", deleteAuditLogCmd);
                string responseString = string.Empty;
                // The body is sent with the application/xml content type. The returned string is
                // logged, and responseString is filled through ref.
                string response = DM2WebLib.HttpUtil.Post(url, deleteAuditLogCmd, "application/xml", ref responseString);
                LogUtil.getLogger().DebugLvl(methodName, 2, "Delete AuditCore data response is , [{0}] ", response);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(methodName, 1, "Error occurred while deleting auditcore data : ", ex.Message);
            }
        }

        /// <summary>
        /// Passes the lookup straight to dbEdiscovery and returns its result without checking it.
        /// </summary>
        public int GetBakupSetIdWithNoJobs(int datasourceId)
        {
            dbEdiscovery dbEdiscoveryobj = new dbEdiscovery();
            return dbEdiscoveryobj.getBakupSetIdWithNoJobs(datasourceId);
        }

        /// <summary>
        /// Deletes every linked datasource first and the inventory last. When no eDiscovery
        /// metadata is found, nothing is deleted, not even the inventory. DeleteDatasource does not
        /// throw on a failed delete, so the loop always reaches the inventory.
        /// </summary>
        public void DeleteInventory(int inventoryId)
        {
            String methodName = "EdiscoveryHelper:DeleteInventory";
            try
            {
                DatasourceHandler dsHandler = new DatasourceHandler();
                ediscoveryMetadata metadata = GetDataSourceEdiscoveryProperty(inventoryId);
                if (metadata != null)
                {
                    foreach (EdiscoveryDatasource ds in metadata.associatedDatasource ?? Enumerable.Empty<EdiscoveryDatasource>())
                    {
                        DeleteDatasource(ds.datasourceId);
                    }
                    DeleteDatasource(inventoryId);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
                throw new Exception("Error while deleting inventory.Exception:" + e.Message.ToString());
            }
        }
        #endregion
        #region "Handlers"
        /// <summary>
        /// Returns template handlers for every supported server type. They have no datasource and
        /// are not saved. They are built once and stored in the query cache under
        /// "InventorySupportedServers". Unlike CreateHandlers, this set has no client group entry
        /// and no rows parameter.
        /// </summary>
        internal DCubeDataContract.SearchHandlerInfoResp GetSupportedServers()
        {
            String methodName = "EdiscoveryHelper:GetSupportedServers";
            DCubeDataContract.SearchHandlerInfoResp supportedServersHandlers = null;
            try
            {
                object cachedHandlers = CacheImpl.Get("InventorySupportedServers", CacheImpl.CacheEntity.Query);
                // The is check also rules out null, so any cached value of another type is rebuilt
                // and overwritten.
                if (cachedHandlers != null && cachedHandlers is DCubeDataContract.SearchHandlerInfoResp)
                {
                    supportedServersHandlers = cachedHandlers as DCubeDataContract.SearchHandlerInfoResp;
                }
                else
                {
                    supportedServersHandlers = new DCubeDataContract.SearchHandlerInfoResp();
                    supportedServersHandlers.handlerInfos = new List<DCubeDataContract.SearchHandlerInfo>();
                    // Add parent handler
                    // The file server filter template takes the same app type ids as in CreateHandlers.
                    string fileServerAppTypes = new EdiscoveryQueryBuilder().BuildQuery(EdiscoveryHelper.FIELD_R_APP_TYPE_IDS, new List<string>{
                        "11", "42", "43", "33", "13", "106", "17", "18", "19", "20", "21", "29", "74", "64", "63", "36" }, false);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_FILESERVERS, FileServerHandlerFieldList(),
                        string.Format(EdiscoveryHelper.FILESERVERS_HANDLERFILTER, fileServerAppTypes)));

                    // Unlike CreateHandlers, the cached SQL entry filters only on app type 81.
                    string filterValue = string.Format(EdiscoveryHelper.HANDLERFILTER, EdiscoveryHelper.FIELD_R_APP_TYPE_IDS, 81);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_SQL_SERVERS, CommonServerHandlerFieldList(), filterValue));

                    filterValue = string.Format(EdiscoveryHelper.HANDLERFILTER, EdiscoveryHelper.FIELD_R_APP_TYPE_IDS, 22);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(GET_ORACLE_SERVERS, CommonServerHandlerFieldList(), filterValue));

                    filterValue = string.Format("r_appTypeIds:{0} AND InstanceType:{1}", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 7);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_ONEDRIVE_SERVERS, CommonServerHandlerFieldList(),
                                            filterValue));

                    filterValue = string.Format("r_appTypeIds:{0} AND InstanceType:{1}", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 2);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_GOOGLEDRIVE_SERVERS, CommonServerHandlerFieldList(), filterValue));

                    filterValue = string.Format("r_appTypeIds:{0} AND InstanceType:{1}", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 1);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_GMAIL_SERVERS, CommonServerHandlerFieldList(), filterValue));

                    filterValue = string.Format(EdiscoveryHelper.HANDLERFILTER, EdiscoveryHelper.FIELD_R_APP_TYPE_IDS, 78);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_SHAREPOINTSERVERS, CommonServerHandlerFieldList(), filterValue));

                    filterValue = string.Format(EdiscoveryHelper.HANDLERFILTER, EdiscoveryHelper.FIELD_R_APP_TYPE_IDS, 137);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(EdiscoveryHelper.GET_EXCHSERVERS, CommonServerHandlerFieldList(), filterValue));

                    filterValue = string.Format("r_appTypeIds:{0} AND (InstanceType:{1} OR InstanceType:{2} OR InstanceType:{3})",
                        APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS, 5, 6 /*WASABI*/, 20 /*Aliyun*/);
                    supportedServersHandlers.handlerInfos.Add(GetSupportedServer(GET_CLOUD_STORAGE_SERVERS, CommonServerHandlerFieldList(), filterValue));

                    // The set goes into the cache only after every entry is built, so an exception
                    // during building leaves nothing cached.
                    CacheImpl.Add("InventorySupportedServers", supportedServersHandlers, CacheImpl.CacheEntity.Query);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
                throw new Exception("Error while getting supported server .Exception:" + e.Message.ToString());
            }
            return supportedServersHandlers;
        }

        /// <summary>
        /// Built in handlers are not stored in database, hence created every time
        /// </summary>
        /// <param name="name"></param>
        /// <param name="fieldList"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        private DCubeDataContract.SearchHandlerInfo GetSupportedServer(string name, List<string> fieldList, object filterValue = null, string rawCriteria = null)
        {
            // Add parent handler
            DCubeDataContract.SearchHandlerInfo handlerInfo = new DCubeDataContract.SearchHandlerInfo()
            {
                handlerName = name,
                handlerInfo = new DCubeDataContract.HandlerInfo()
                {
                    defaultParams = new Dictionary<string, List<string>>()
                    {
                        { "q", new List<string>() { EdiscoveryHelper.SELECT_ALL }},
                        { EdiscoveryHelper.WT, new List<string>() { EdiscoveryHelper.JSON }},
                        { EdiscoveryHelper.FL, fieldList}
                    }
                }
            };
            if (filterValue is string)
            {
                string value = filterValue as string;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    handlerInfo.handlerInfo.appendParams = new Dictionary<string, List<string>>();
                    handlerInfo.handlerInfo.appendParams.Add(EdiscoveryHelper.FQ, new List<string>() { value });
                }
            }
            else if (filterValue is List<string>)
            {
                List<string> value = filterValue as List<string>;
                if (value != null && value.Count > 0)
                {
                    handlerInfo.handlerInfo.appendParams = new Dictionary<string, List<string>>();
                    // In the List<string> case the caller's list becomes the fq value itself, so
                    // later changes to that list show in the handler.
                    handlerInfo.handlerInfo.appendParams.Add(EdiscoveryHelper.FQ, value);
                }
            }

            if (!string.IsNullOrWhiteSpace(rawCriteria))
            {
                handlerInfo.handlerInfo.rawAppendParams = new List<string>();
                handlerInfo.handlerInfo.rawAppendParams.Add(rawCriteria);
            }
            return handlerInfo;
        }

        /// <summary>
        /// Saves a handler for a datasource with default q, rows 100, wt=json and the given field
        /// list, plus an optional fq filter and raw criteria. It returns the first saved handler,
        /// or null when saving fails, returns nothing or throws. Exceptions are logged and never
        /// rethrown.
        /// </summary>
        internal DCubeDataContract.SearchHandlerInfo CreateHandler(int datasourceid, string dataSourceName,
            string handlerName, List<string> fieldList, object filterValue = null, string rawCriteria = null)
        {
            String methodName = "EdiscoveryHelper:CreateHandler";
            DCubeDataContract.SearchHandlerInfo searchHandlerInfo = null;
            try
            {
                LogUtil.getLogger().DebugLvl(methodName, 4, "Creating handler [{0}] , name [{1}]for datasource [{2}]", datasourceid,
                    handlerName, dataSourceName);
                // Add parent handler
                DCubeDataContract.SearchHandlerInfo handlerInfo = new DCubeDataContract.SearchHandlerInfo();
                handlerInfo.dataSourceId = datasourceid;
                handlerInfo.dataSourceName = dataSourceName;
                handlerInfo.handlerName = handlerName;
                handlerInfo.handlerInfo = new DCubeDataContract.HandlerInfo();
                handlerInfo.handlerInfo.defaultParams = new Dictionary<string, List<string>>();
                handlerInfo.handlerInfo.defaultParams.Add("q", new List<string>() { EdiscoveryHelper.SELECT_ALL });
                handlerInfo.handlerInfo.defaultParams.Add(EdiscoveryHelper.ROWS, new List<string>() { "100" });
                handlerInfo.handlerInfo.defaultParams.Add(EdiscoveryHelper.WT, new List<string>() { EdiscoveryHelper.JSON });
                // The field list is stored by reference, not copied.
                handlerInfo.handlerInfo.defaultParams.Add(EdiscoveryHelper.FL, fieldList);
                // A string filter or a non-empty List<string> becomes the fq parameter. Any other
                // filterValue type, a blank string or an empty list leaves appendParams unset.
                if (filterValue is string)
                {
                    string value = filterValue as string;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        handlerInfo.handlerInfo.appendParams = new Dictionary<string, List<string>>();
                        handlerInfo.handlerInfo.appendParams.Add(EdiscoveryHelper.FQ, new List<string>() { value });
                    }
                }
                else if (filterValue is List<string>)
                {
                    List<string> value = filterValue as List<string>;
                    if (value != null && value.Count > 0)
                    {
                        handlerInfo.handlerInfo.appendParams = new Dictionary<string, List<string>>();
                        handlerInfo.handlerInfo.appendParams.Add(EdiscoveryHelper.FQ, value);
                    }
                }

                if (!string.IsNullOrWhiteSpace(rawCriteria))
                {
                    handlerInfo.handlerInfo.rawAppendParams = new List<string>();
                    handlerInfo.handlerInfo.rawAppendParams.Add(rawCriteria);
                }

                // The handler is saved under the current UserId. Only the first entry in the
                // response is used.
                DCubeDataContract.SearchHandlerInfoResp resp = new SearchHandler().saveHandlerInfo(this.UserId, handlerInfo);
                if (resp != null)
                {
                    if (resp.handlerInfos != null && resp.handlerInfos.Count > 0)
                    {
                        searchHandlerInfo = resp.handlerInfos[0];
                        LogUtil.getLogger().DebugLvl(methodName, 2, "Created handler [{0}] , name [{1}]for datasource [{2}]", searchHandlerInfo,
                            resp.handlerInfos[0].handlerName, dataSourceName);
                    }
                    else if (resp.error != null)
                    {
                        // When no handler comes back, the service's error message is logged, and
                        // the method still returns null.
                        LogUtil.getLogger().DebugLvl(methodName, 1, resp.error.errLogMessage);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 1, "Failed to generate Handler, no error returned");
                    }
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(methodName, exp);
            }
            return searchHandlerInfo;
        }

        /// <summary>
        /// Looks up a datasource id by name for the current user. A positive result means the name
        /// is already taken. An exception during the lookup is logged, and -1 is returned.
        /// </summary>
        public int CheckIfExists(string dsName, SEDSType type, ref int coreid)
        {
            String methodName = "EdiscoveryHelper:CheckIfExists";
            int datasourceId = -1;
            try
            {
                DatasourceHandler handler = new DatasourceHandler();
                datasourceId = handler.GetDataSourceId(UserId, dsName);
                if (datasourceId > 0)
                {
                    LogUtil.getLogger().DebugLvl(methodName, 5, "Datasource already exists dsid[{0}]", datasourceId);
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(methodName, exp);
            }
            return datasourceId;
        }
        #endregion
        #region "Inventory Summary"

        /// <summary>
        /// Returns the assets found by searching the inventory's default handler for records whose
        /// record type is 0, capped at INVENTORY_FILE_SERVER_COUNT rows. The result is an empty
        /// list when there is no default handler, the search fails or throws, or the response is
        /// blank.
        /// </summary>
        public List<InventoryAsset> GetInventoryFileSystemAssets(int inventoryId)
        {
            String methodName = "EdiscoveryHelper:GetInventoryFileSystemAssets";
            List<InventoryAsset> assets = new List<InventoryAsset>();
            try
            {
                // Get Default handler
                SearchHandler shandler = new SearchHandler();
                DCubeDataContract.SearchHandlerInfoResp hinfo = shandler.GetDefaultHandler(this.UserId, inventoryId);
                if (hinfo != null && hinfo.handlerInfos != null && hinfo.handlerInfos.Count > 0)
                {
                    DCubeDataContract.SearchHandlerInfo defaultHandlerInfo = hinfo.handlerInfos[0];
                    // The q value comes from HANDLERFILTER with FIELD_RECORD_TYPE and 0, and it
                    // replaces the handler's default select-all query for this request.
                    string query = string.Format(HANDLERFILTER, FIELD_RECORD_TYPE, 0);
                    DCubeDataContract.DCubeSearchRequest request = new DCubeDataContract.DCubeSearchRequest()
                    {
                        searchParams = new List<DCubeDataContract.NameValuePair>(){
                            new DCubeDataContract.NameValuePair(){ key = "q" , value = query},
                            new DCubeDataContract.NameValuePair(){ key = EdiscoveryHelper.WT, value = EdiscoveryHelper.JSON},
                            new DCubeDataContract.NameValuePair(){ key = EdiscoveryHelper.ROWS, value = INVENTORY_FILE_SERVER_COUNT.ToString()}}
                    };
                    string response = null;
                    LogUtil.getLogger().DebugLvl(methodName, 10, "Performing search to check if client is contentindexed[{0}]", query);

                    // The search runs against the handler's id and name, and the raw response text
                    // is returned through ref.
                    var sres = new DCubeSearch()
                                .getInstance(DCubeSearch.DCubeSearchType.Handler)
                                .PerformSearch(this.UserId, defaultHandlerInfo.handlerId, defaultHandlerInfo.handlerName, null, request, ref response);

                    // Results are parsed only when errorCode is 0 and the response has content;
                    // otherwise the empty list is returned.
                    if (sres.errorCode == 0 && !string.IsNullOrWhiteSpace(response))
                    {
                        assets = new EDiscoveryUtilities().GetAssetsFromSearchResponse(response);
                    }
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(methodName, exp);
            }
            return assets;
        }
        #endregion
    }
}
