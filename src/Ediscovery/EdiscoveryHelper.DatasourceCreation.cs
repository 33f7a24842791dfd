/*
 * Creates eDiscovery datasources tied to an inventory datasource, for client computers, users,
 * custom database queries and LDAP named servers. Each create method first builds a datasource
 * name from a type-specific modifier and a base name. It then calls CheckIfExists and either
 * reuses the existing id or calls CreateDataSource with properties derived from an
 * ediscoveryMetadata object. That object carries the target inventory datasource id, a primary key
 * and the comma-joined field names. For newly created client and V2 users datasources, the schema
 * fields are pushed with UpdateSchema before ConfigEDiscoveryDatasource runs. The client, users
 * and custom database methods log exceptions and return a partly filled result, the LDAP method
 * rethrows, and validateInventoryAssets rejects incoming assets whose names match an already
 * associated datasource.
 */
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using System;
using System.Linq;
using com.pelvevel.biz.http;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using ApiMsg;
using AppMsg;
using com.pelvevel.biz.Ediscovery.Models;
using System.Text;
using Newtonsoft.Json;

namespace com.pelvevel.biz.Ediscovery
{
    #region class
    public partial class EdiscoveryHelper :  HttpBaseModule
    {
        #region public method
        /// <summary>
        /// Creates or reuses the client computer datasource for an inventory. datasourceId is set
        /// only when the lookup or creation yields an id. Exceptions are logged and swallowed, so
        /// callers must inspect datasourceId rather than wait for an exception.
        /// </summary>
        public EdiscoveryDatasource CreateClientDataSourceV2(int inventoryDatasourceId, InventoryInfo configRequest)
        {
            string MethodName = "EdiscoveryHelper:CreateClientDataSource";

            EdiscoveryDatasource ediscoveryDataSource = new EdiscoveryDatasource();

            try
            {
                // These schema fields are used twice: as the comma-joined fieldList in the
                // metadata, and as the schema pushed by UpdateSchema after creation.
                List<CVSchemaField> fieldlists = GetClientFields();

                StringBuilder finalString = new StringBuilder();
                // Every field name gets a trailing comma, so fields "a" and "b" give "a,b,". An
                // empty field list gives an empty string.
                fieldlists.ForEach(item => finalString.Append(item.fieldName + ","));

                // The name combines the datasource type, the client modifier and the inventory
                // name. A null, empty or whitespace result skips all lookup and creation, and the
                // method returns an empty result object.
                var dsName = GetNameUsingModifier(SEDSType.NIM_CLIENT_COMPUTER,
                    APPCLIENT_DATABASE_DATASOURCE_MODIFIER, configRequest.inventoryName);
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                    "Creating client datasource for the inventoryid [{0}], name [{1}]",
                    inventoryDatasourceId, dsName);

                if (!string.IsNullOrWhiteSpace(dsName))
                {


                    // coreId starts at -1 and is filled through ref by CheckIfExists or
                    // CreateDataSource. The new value is what the schema request below uses.
                    int coreId = -1;
                    int exsitingDSid = CheckIfExists(dsName, SEDSType.NIM_CLIENT_COMPUTER, ref coreId);
                    // A positive id means a datasource with this name already exists. It is reused
                    // as is, and the schema update and configuration below are not repeated for
                    // it.
                    if (exsitingDSid > 0)
                    {
                        ediscoveryDataSource.datasourceId = exsitingDSid;
                    }
                    else
                    {
                        // The metadata names the inventory datasource this one feeds and keys rows
                        // on the net host name field. The modifyPrimaryKey flag and its two field
                        // names are passed unchanged to the property builder.
                        ediscoveryMetadata ediscMetaData = new ediscoveryMetadata()
                        {
                            targetDatasourceId = inventoryDatasourceId.ToString(),
                            primaryKey = FIELD_NET_HOSTNAME,
                            fieldList = finalString.ToString(),
                            useDefaults = "appclient",
                            modifyPrimaryKey = true,
                            primaryKeyModifier = FIELD_MACHINE_IDENTIFIER,
                            modifiedPrimaryKey = FIELD_IP_ADDRESS
                        };

                        // CreateDataSource returns the new id and updates coreId through ref. A
                        // zero or negative id skips both follow-up steps, and the method still
                        // returns the result with its names filled in.
                        ediscoveryDataSource.datasourceId = CreateDataSource(dsName,
                        SEDSType.NIM_CLIENT_COMPUTER,
                            GetClientDatasourcePropertiesV2(ediscMetaData),
                            ref coreId);

                        if (ediscoveryDataSource.datasourceId > 0)
                        {
                            // The schema request targets the new datasource and the core id just
                            // returned. UpdateSchema runs before ConfigEDiscoveryDatasource, so
                            // the fields exist when configuration is applied.
                            ManageSchemaReq request = new ManageSchemaReq();
                            request.datasourceId = ediscoveryDataSource.datasourceId;
                            request.coreId = coreId;
                            request.schema = new CVSchema();
                            request.schema.schemaFields = fieldlists;


                            UpdateSchema(request);
                            ConfigEDiscoveryDatasource(ediscoveryDataSource.datasourceId, SEDSType.NIM_CLIENT_COMPUTER, false);

                        }
                    }


                    // The names and type are set on both the reuse and the create paths. They are
                    // also set when creation returned a non-positive id.
                    ediscoveryDataSource.dsName = dsName;
                    ediscoveryDataSource.givenName = dsName;
                    ediscoveryDataSource.type = EntityType.EDISCOVERY;
                    // Only the V2 client and V2 users methods set a data provider type.
                    ediscoveryDataSource.dsDataProviderType = "EDiscovery_Clients";
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "dsName is empty");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets whatever fields
                // were set before the failure.
                DM2WebLib.Utils.LogUtil.getLogger().logException(MethodName, ex);
            }
            return ediscoveryDataSource;
        }

        /// <summary>
        /// Creates or reuses a users datasource keyed on the email field. Unlike the V2 variant, it
        /// sends no schema update and sets no data provider type, and it relies on
        /// GetUsersDatasourceProperties for the fields.
        /// </summary>
        public EdiscoveryDatasource CreateUsersDataSource(int inventoryDatasourceId, InventoryInfo configRequest)
        {
            string MethodName = "EdiscoveryHelper:CreateUsersDataSource";

            EdiscoveryDatasource ediscoveryDataSource = new EdiscoveryDatasource();

            try
            {
                List<CVSchemaField> fieldlists = GetUsersFields();

                StringBuilder finalString = new StringBuilder();
                fieldlists.ForEach(item => finalString.Append(item.fieldName + ","));

                var dsName = GetNameUsingModifier(SEDSType.NIM_SQL_USERS,
                    UMUSERS_DATABASE_DATASOURCE_MODIFIER, configRequest.inventoryName);
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                    "Creating users datasource for the inventoryid [{0}], name [{1}]",
                    inventoryDatasourceId, dsName);

                if (!string.IsNullOrWhiteSpace(dsName))
                {
                    int coreId = -1;
                    int exsitingDSid = CheckIfExists(dsName, SEDSType.NIM_SQL_USERS, ref coreId);
                    if (exsitingDSid > 0)
                    {
                        ediscoveryDataSource.datasourceId = exsitingDSid;
                    }
                    else
                    {
                        // This metadata carries only the target id, the email primary key and the
                        // field list, with no primary key modifier settings.
                        ediscoveryMetadata ediscMetaData = new ediscoveryMetadata()
                        {
                            targetDatasourceId = inventoryDatasourceId.ToString(),
                            primaryKey = FIELD_EMAIL,
                            fieldList = finalString.ToString()
                        };

                        ediscoveryDataSource.datasourceId = CreateDataSource(dsName,
                        SEDSType.NIM_SQL_USERS,
                            GetUsersDatasourceProperties(ediscMetaData),
                            ref coreId);

                        if (ediscoveryDataSource.datasourceId > 0)
                        {
                            // Configuration runs only for a newly created datasource with a
                            // positive id.
                            ConfigEDiscoveryDatasource(ediscoveryDataSource.datasourceId, SEDSType.NIM_SQL_USERS, false);
                        }
                    }

                    ediscoveryDataSource.dsName = dsName;
                    ediscoveryDataSource.givenName = dsName;
                    ediscoveryDataSource.type = EntityType.EDISCOVERY;
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "dsName is empty");
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(MethodName, ex);
            }

            return ediscoveryDataSource;
        }

        /// <summary>
        /// Follows the V2 client flow but uses the users modifier, the email key and the users
        /// fields. The lookup and creation use the NIM_CLIENT_COMPUTER type, and after creation the
        /// users schema is pushed and the provider type is set to EDiscovery_Users.
        /// </summary>
        public EdiscoveryDatasource CreateUsersDataSourceV2(int inventoryDatasourceId, InventoryInfo configRequest)
        {
            string MethodName = "EdiscoveryHelper:CreateUsersDataSource";

            EdiscoveryDatasource ediscoveryDataSource = new EdiscoveryDatasource();

            try
            {
                List<CVSchemaField> fieldlists = GetUsersFields();

                StringBuilder finalString = new StringBuilder();
                fieldlists.ForEach(item => finalString.Append(item.fieldName + ","));

                var dsName = GetNameUsingModifier(SEDSType.NIM_CLIENT_COMPUTER,
                    UMUSERS_DATABASE_DATASOURCE_MODIFIER, configRequest.inventoryName);
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                    "Creating users datasource for the inventoryid [{0}], name [{1}]",
                    inventoryDatasourceId, dsName);

                if (!string.IsNullOrWhiteSpace(dsName))
                {
                    int coreId = -1;
                    // The existence check uses the same type as creation below, so a reused id
                    // comes from a datasource of that type with this name.
                    int exsitingDSid = CheckIfExists(dsName, SEDSType.NIM_CLIENT_COMPUTER, ref coreId);
                    if (exsitingDSid > 0)
                    {
                        ediscoveryDataSource.datasourceId = exsitingDSid;
                    }
                    else
                    {
                        ediscoveryMetadata ediscMetaData = new ediscoveryMetadata()
                        {
                            targetDatasourceId = inventoryDatasourceId.ToString(),
                            primaryKey = FIELD_EMAIL,
                            fieldList = finalString.ToString()
                        };

                        ediscoveryDataSource.datasourceId = CreateDataSource(dsName,
                        SEDSType.NIM_CLIENT_COMPUTER,
                            GetUsersDatasourcePropertiesV2(ediscMetaData),
                            ref coreId);

                        if (ediscoveryDataSource.datasourceId > 0)
                        {
                            // As in the client flow, UpdateSchema is given the freshly returned
                            // coreId and must run before ConfigEDiscoveryDatasource.
                            ManageSchemaReq request = new ManageSchemaReq();
                            request.datasourceId = ediscoveryDataSource.datasourceId;
                            request.coreId = coreId;
                            request.schema = new CVSchema();
                            request.schema.schemaFields = fieldlists;


                            UpdateSchema(request);
                            ConfigEDiscoveryDatasource(ediscoveryDataSource.datasourceId, SEDSType.NIM_CLIENT_COMPUTER, false);
                        }
                    }

                    ediscoveryDataSource.dsName = dsName;
                    ediscoveryDataSource.givenName = dsName;
                    ediscoveryDataSource.type = EntityType.EDISCOVERY;
                    ediscoveryDataSource.dsDataProviderType = "EDiscovery_Users";

                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "dsName is empty");
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(MethodName, ex);
            }
            return ediscoveryDataSource;
        }

        /// <summary>
        /// Turns an asset's name/value map into the SE properties used to create a custom database
        /// datasource. Returns null when the map has no SQL select statement entry, and callers
        /// treat null as failure. Names are matched with CompareTo equal to zero, which is a
        /// case-sensitive comparison under the current culture.
        /// </summary>
        public List<SEProperty> GetCommCellDBDatasourceProperties(AppMsg.NameValueMaps map, ediscoveryMetadata ediscMetaData)
        {
            string methodName = "EdiscoveryHelper:GetCommCellDBDatasourceProperties";
            List<SEProperty> seProperties = null;
            string value = null;

            if (ediscMetaData!=null)
            {
                // The metadata is serialized to JSON and becomes the value of the eDiscovery
                // property. When the metadata is null, that property's value stays null.
                value = JsonConvert.SerializeObject(ediscMetaData);
            }
            
            // Find returns the first entry with a matching name, or null when none matches.
            var sqlProperty= map.nameValues.Find(x => x.name.CompareTo(PROPERTY_SQL_SELECT_STATEMENT) == 0);
            var tableNameProperty= map.nameValues.Find(x => x.name.CompareTo(PROPERTY_TABLE_NAME) == 0);
            var primaryKeyProperty= map.nameValues.Find(x => x.name.CompareTo(PROPERTY_PRIMARY_KEY) == 0);
            var commCellIdProperty= map.nameValues.Find(x => x.name.CompareTo(FIELD_COMMCELL_ID) == 0);

            if (sqlProperty != null)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(methodName, 10, "Query used [{0}]", sqlProperty.value);

                // A missing table name or primary key becomes an empty string. The commcell id
                // entry is read directly, so it must be present; CreateCustomDBDatasource checks
                // for it before calling.
                seProperties = new List<SEProperty>
                {
                    new SEProperty {propertyName = FIELD_COMMCELL_ID,propertyValue=commCellIdProperty.value },
                    new SEProperty {propertyName = PROPERTY_SQL_SELECT_STATEMENT,propertyValue=sqlProperty.value,propertyNameSEA=PROPERTY_SQL_SELECT_STATEMENT},
                    new SEProperty {propertyName = PROPERTY_EDISCOVERYPROPERTY,propertyNameSEA=PROPERTY_EDISCOVERYPROPERTY,propertyValue=value},
                    new SEProperty {propertyName=PROPERTY_TABLE_NAME,propertyNameSEA=PROPERTY_TABLE_NAME,propertyValue=tableNameProperty == null ? string.Empty: tableNameProperty.value},
                    new SEProperty {propertyName=PROPERTY_PRIMARY_KEY,propertyNameSEA=PROPERTY_PRIMARY_KEY,propertyValue=primaryKeyProperty == null ? string.Empty: primaryKeyProperty.value},

                };
            }
            else
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(methodName, 1, "No query specified.");
            }

            return seProperties;
        }

        /// <summary>
        /// Sets cloud client id to use for asset lookup
        /// </summary>
        public void SetCloudClientIdFromInventoryId(int inventoryId)
        {
            // CloudNodeClientId changes only when datasource info is found with a positive client
            // id. A null result or a zero or negative id leaves the previous value, and lookup
            // failures are only logged.
            string methodName = "EdiscoveryHelper:SetCloudClientIdFromInventoryId";
            try
            {
                DataSourceInfo dsInfo = GetDatasourceInfo(inventoryId);

                if (dsInfo != null)
                {
                    if (dsInfo.clientId > 0)
                    {
                        CloudNodeClientId = dsInfo.clientId;
                    }
                }
            }
            catch (Exception ex)
            {                
                DM2WebLib.Utils.LogUtil.getLogger().logException(methodName, ex);
            }
        }

        /// <summary>
        /// Creates or reuses a datasource backed by an asset's SQL query. The asset must have a
        /// non-blank name, a primary key entry and a commcell id entry, otherwise nothing is
        /// created. The result stays empty, and exceptions are logged rather than thrown.
        /// </summary>
        public EdiscoveryDatasource CreateCustomDBDatasource(int inventoryDatasourceId, InventoryAsset asset)
        {
            string MethodName = "EdiscoveryHelper:CreateCustomDBDatasource";

            EdiscoveryDatasource ediscoveryDataSource = new EdiscoveryDatasource();

            try
            {

                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                    "Creating custom database datasource for the inventoryid [{0}], assetName [{1}]",
                    inventoryDatasourceId, asset.name);

                // GetCustomDBFields runs the asset's query to discover columns and throws when
                // none are returned. The catch below turns that into an empty result.
                List<CVSchemaField> fieldlists = GetCustomDBFields(asset);

                StringBuilder finalString = new StringBuilder();
                fieldlists.ForEach(item => finalString.Append(item.fieldName + ","));
                // The asset's own primary key entry becomes the metadata primary key. When it is
                // missing, the branch that logs "dsName is empty" is taken.
                var primaryKey = asset.propertyValues.nameValues.Find(x => x.name.CompareTo(PROPERTY_PRIMARY_KEY) == 0);
                if (!string.IsNullOrWhiteSpace(asset.name) && primaryKey != null)
                {

                    ediscoveryMetadata ediscMetaData = new ediscoveryMetadata()
                    {
                        targetDatasourceId = inventoryDatasourceId.ToString(),
                        primaryKey = primaryKey.value,
                        fieldList = finalString.ToString()
                    };
                    // Without a commcell id entry the method only logs and returns an empty
                    // result.
                    var commCellIdProperty = asset.propertyValues.nameValues.Find(x => x.name.CompareTo(FIELD_COMMCELL_ID) == 0);
                    if (commCellIdProperty != null)
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                           "Creating datasource for asset[{0}]",
                           asset.name);
                        // A null result means the asset has no SQL select statement entry.
                        List<SEProperty> seProperties = GetCommCellDBDatasourceProperties(asset.propertyValues, ediscMetaData);

                        if (seProperties != null)
                        {
                            //** generate dsname using given dsname + modifier (customdatabase)**  
                            int coreId = -1;
                            // The name combines the custom database modifier with the asset name.
                            // Lookup and creation both use the NIM_SQL_USERS type, and unlike the
                            // client and users flows there is no schema update or
                            // ConfigEDiscoveryDatasource call.
                            var dsName = GetNameUsingModifier(SEDSType.NIM_SQL_USERS, CUSTOM_DATABASE_DATASOURCE_MODIFIER, asset.name);

                            int exsitingDSid = CheckIfExists(dsName, SEDSType.NIM_SQL_USERS, ref coreId);
                            
                            if (exsitingDSid > 0)
                            {
                                ediscoveryDataSource.datasourceId = exsitingDSid;
                            }
                            else
                            {
                                ediscoveryDataSource.datasourceId = CreateDataSource(dsName, SEDSType.NIM_SQL_USERS, seProperties, ref coreId);
                            }

                            ediscoveryDataSource.dsName = dsName;
                            // givenName holds the asset name, not the modified dsName.
                            // validateInventoryAssets compares incoming asset names against
                            // givenName to detect duplicates.
                            ediscoveryDataSource.givenName = asset.name;
                            ediscoveryDataSource.type = EntityType.EDISCOVERY_CUSTOM_DATABASE;
                        }

                        else
                        {
                            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "Failed while getting properties.assetName[{0}]",
                             asset.name);
                        }

                    }

                    else
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                           "Custom database creation request for asset[{0}]",
                           asset.name);
                    }
                }
                else
                {
                    // This branch is also taken when the asset name is present but the primary key
                    // entry is missing.
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "dsName is empty");
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(MethodName, ex);
            }

            return ediscoveryDataSource;
        }
        #endregion

        #region internal method
        /// <summary>
        /// Discovers a query's columns by sending an SE_ANY_REPOSITORY flat meta-info request that
        /// runs the asset's SQL with one output row. Each returned column becomes an indexed,
        /// default-searched string field. The asset must contain a SQL select statement entry,
        /// because its value is read without a null check.
        /// </summary>
        private List<CVSchemaField> GetCustomDBFields(InventoryAsset assets)
        {
            List<CVSchemaField> fieldLists = null;

            SEGenericMetaInfo seGenericMetaInfo = new SEGenericMetaInfo()
            {
                type = SEMetaInfoType.SEMI_ANY_REPOSITORY,
                cloudId = cloudId,
                isFlatQuery=true,
                additionalInfos = new DM2ContentIndexingMsg.NameValueMaps()
                {
                    nameValues = new List<DM2ContentIndexingMsg.NameValueMap>()
                    {
                        new DM2ContentIndexingMsg.NameValueMap(){name = REQUEST_TYPE,value = FETCH_DBTABLES},
                        new DM2ContentIndexingMsg.NameValueMap(){name = FIELD_COMMCELL_ID,value="2"}
                    }
                },
                queryInfo = new SEQueryInfo
                {                
                    query = assets.propertyValues.nameValues.Find(x=>x.name.CompareTo(PROPERTY_SQL_SELECT_STATEMENT)==0).value,
                    outputInfos = new SEOutputInfo { rowsCnt = 1 }
                }
            };

            // getInfo runs as the current UserId. A null response or a null queryInfo leaves
            // fieldLists null, which leads to the exception below.
            SEGenericMetaInfo seGenericAssetsDetail = new SEMetaInfoHandler().getInfo(UserId, seGenericMetaInfo);

            if (seGenericAssetsDetail != null && seGenericAssetsDetail.queryInfo != null)
            {
                if (seGenericAssetsDetail.queryInfo.columnNames != null)
                {
                    fieldLists = new List<CVSchemaField>();
                    // Columns keep the order the handler returns them in, and that order decides
                    // the field list string built by the caller.
                    foreach (SEColumnsMetaInfo columnMeta in seGenericAssetsDetail.queryInfo.columnNames)
                    {
                        fieldLists.Add(new CVSchemaField
                        {
                            fieldName = columnMeta.columnName,                            
                            type = TYPE_STRING,
                            indexed = true,
                            searchDefault = true
                        });
                    }
                }                
            }

            // Only a null list throws. A non-null but empty columnNames collection returns an
            // empty field list and lets datasource creation continue.
            if(fieldLists== null)
            {
                throw new Exception($"No columns present in the given query.");
            }

            return fieldLists;
        }

        /// <summary>
        /// Rejects an inventory request when any incoming asset name matches the givenName of a
        /// datasource already associated with that inventory. It throws InvalidOperationException
        /// naming the first match. For example, stored names {"HR_DB"} and incoming "Sales","HR_DB"
        /// raise "Asset [HR_DB] already exists."
        /// </summary>
        public void validateInventoryAssets(InventoryInfo inventoryInfo)
        {
            // A null inventoryInfo makes the lifted comparison false. A zero or negative
            // inventoryId or null assets also skips all checks.
            var inventoryAssets = inventoryInfo?.inventoryId > 0 ? inventoryInfo?.assets : null;
            if (inventoryAssets != null)
            {
                var assets = GetDataSourceEdiscoveryProperty(inventoryInfo.inventoryId);

                if (assets?.associatedDatasource != null && assets != null && assets.associatedDatasource.Count > 0)
                {
                    // The HashSet uses the default string comparer, which is ordinal and
                    // case-sensitive, so "hr_db" does not match "HR_DB".
                    var storedItemsIds = new HashSet<string>(assets.associatedDatasource.
                        Select(s => s.givenName));

                    List<InventoryAsset> matches = inventoryInfo.assets?.Where(m => storedItemsIds.Contains(m.name))?
                           .ToList();

                    if (matches != null && matches.Count > 0)
                    {
                        throw new InvalidOperationException(
                            String.Format("Asset [{0}] already exists.", matches[0].name));
                    }
                }
            }
        }


        /// <summary>
        /// Creates an LDAP datasource for a named server. Unlike the other create methods, an
        /// existing datasource with the same name is an error, and any exception is logged and then
        /// rethrown to the caller. The base name is the inventory name and server joined by "_",
        /// for example "Inv1" and "dc01" give "Inv1_dc01" before the modifier is applied.
        /// </summary>
        public EdiscoveryDatasource CreateLDAPDataSource(int inventoryDatasourceId, string namedServer, string InventoryName)
        {
            string MethodName = "EdiscoveryHelper:CreateLDAPDataSource";

            EdiscoveryDatasource ediscoveryDataSource = new EdiscoveryDatasource();
            try
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 4,
                    "Creating ldap datasource for the inventoryid [{0}], namedserver [{1}]",
                    inventoryDatasourceId, namedServer);

                List<CVSchemaField> fieldlists = GetLDAPFields();

                // The CI status and backed-up status names are appended after the LDAP fields. The
                // list therefore ends without a trailing comma, as in "cn,dns," followed by the CI
                // status, a comma and the backed-up status.
                StringBuilder finalString = new StringBuilder();
                fieldlists.ForEach(item => finalString.Append(item.fieldName + ","));
                finalString.Append(FIELD_CI_STATUS);
                finalString.Append(",");
                finalString.Append(FIELD_BACKEDUP_STATUS);

                var dsName = GetNameUsingModifier(SEDSType.NIM_ACTIVE_DIRECTORY,
                    LDAP_DATASOURCE_MODIFIER, InventoryName + "_" + namedServer);

                if (!string.IsNullOrWhiteSpace(dsName))
                {
                    // The DNS host name is both the primary key and the target core field name.
                    // The modifyPrimaryKey settings match those of the V2 client datasource.
                    ediscoveryMetadata ediscMetaData = new ediscoveryMetadata()
                    {
                        targetDatasourceId = inventoryDatasourceId.ToString(),
                        primaryKey = FIELD_DNS_HOSTNAME,
                        fieldList = finalString.ToString(),
                        targetCoreFieldName = FIELD_DNS_HOSTNAME,
                        modifyPrimaryKey = true,
                        primaryKeyModifier = FIELD_MACHINE_IDENTIFIER,
                        modifiedPrimaryKey = FIELD_IP_ADDRESS
                    };
                    // A null property list is treated as failure and only logged; no datasource is
                    // created in that case.
                    List<SEProperty> seProperties = GetLDAPDatasourceProperties(namedServer, ediscMetaData, inventoryDatasourceId);

                    if (seProperties != null)
                    {
                        int coreId = -1;

                        // An existing id here throws instead of being reused. The catch below logs
                        // the exception and rethrows it, so the caller sees the duplicate.
                        int exsitingDSid = CheckIfExists(dsName, SEDSType.NIM_ACTIVE_DIRECTORY, ref coreId);

                        if (exsitingDSid > 0)
                        {
                            throw new InvalidOperationException(
                                String.Format("Asset [{0}] already exists.", namedServer));
                        }

                        // namedServer is passed as an extra argument to CreateDataSource, unlike
                        // in the other create flows.
                        ediscoveryDataSource.datasourceId = CreateDataSource(dsName, SEDSType.NIM_ACTIVE_DIRECTORY, seProperties, ref coreId, namedServer);
                        if (ediscoveryDataSource.datasourceId > 0)
                        {
                            // Configuration runs only for a positive id, but the names below are
                            // set either way.
                            ConfigEDiscoveryDatasource(ediscoveryDataSource.datasourceId, SEDSType.NIM_ACTIVE_DIRECTORY, false);
                        }

                        ediscoveryDataSource.dsName = dsName;
                        ediscoveryDataSource.givenName = namedServer;
                        ediscoveryDataSource.type = EntityType.EDISCOVERY_LDAP;
                    }
                    else
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "Failed while getting LDAP properties.NamedServer[{0}]",
                          namedServer);
                    }
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(MethodName, 1, "dsName is empty");
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(MethodName, ex);

                // The logged exception propagates to the caller, which is why callers of this
                // method need their own handling.
                throw ex;
            }

            return ediscoveryDataSource;
        }

       
        /// <summary>
        /// Returns a new list on each call, so callers can modify it without affecting later calls.
        /// </summary>
        internal List<string> FileServerHandlerFieldList()
        {
            return new List<string> { FIELD_NAME, FIELD_LDAP_DOMAIN, FIELD_LDAP_OS, FIELD_LDAP_CN, FIELD_DNS_HOSTNAME, FIELD_DESCRIPTION,FIELD_CLIENT_ID,FIELD_CI_STATUS,FIELD_BACKEDUP_STATUS,FIELD_OSSUBTYPE };
        }

        private List<string> EmailRecipientsHandlerFieldList()
        {
            // A fixed list of LDAP user attribute field names, rebuilt on each call.
            return new List<string> { FIELD_LDAP_USER_PRINCIPAL_NAME, FIELD_DESCRIPTION, FIELD_LDAP_HOME_DIRECTORY, FIELD_LDAP_HOME_DRIVE, FIELD_LDAP_OBJECT_GUID,
                FIELD_LDAP_TITLE, FIELD_LDAP_MAIL, FIELD_LDAP_EXT_ATTRIB_4,FIELD_LDAP_EXCHMAIL_BOX_GUID, FIELD_LDAP_EXCH_ARCHIVE_QUOTA, FIELD_LDAP_PROXY_ADDRESS, FIELD_LDAP_SAM_ACCOUNT_NAME,
                FIELD_LDAP_OBJECT_CLASS, FIELD_LDAP_SN, FIELD_LDAP_OBJECT_SID, FIELD_LDAP_OBJECT_CATEGORY, FIELD_LDAP_GIVEN_NAME, FIELD_LDAP_DISPLAY_NAME,
                FIELD_LDAP_MEMBER_OF,FIELD_LDAP_CN,FIELD_LDAP_CO };
        }

        private List<string> SQLServersHandlerFieldList()
        {
            // A fixed list of LDAP and data source field names, rebuilt on each call.
            return new List<string> { FIELD_LDAP_CN,  FIELD_LDAP_SERVICE_PRINCIPAL_NAME, FIELD_DATA_SOURCE_TYPE, FIELD_DATA_SOURCE_NAME,FIELD_DATA_SOURCE, FIELD_SCORE };
        }

        public List<string> CommonServerHandlerFieldList()
        {
            // Like the file server list, but it includes the net host name and leaves out the OS
            // subtype, and it is newly allocated per call.
            return new List<string> { FIELD_NAME, FIELD_LDAP_DOMAIN, FIELD_LDAP_OS, FIELD_LDAP_CN, FIELD_DESCRIPTION, FIELD_CLIENT_ID,FIELD_CI_STATUS,FIELD_BACKEDUP_STATUS, FIELD_NET_HOSTNAME,FIELD_DNS_HOSTNAME};
        }

        private List<string> WorkStationsHandlerFieldList()
        {
            // A fixed list that adds the country code and data source fields to the common LDAP
            // host fields, rebuilt on each call.
            return new List<string> { FIELD_LDAP_DOMAIN, FIELD_LDAP_OS, FIELD_LDAP_CN, FIELD_DNS_HOSTNAME, FIELD_DESCRIPTION,
            FIELD_LDAP_COUNTRY_CODE, FIELD_NAME, FIELD_DATA_SOURCE_TYPE,
            FIELD_DATA_SOURCE_NAME, FIELD_DATA_SOURCE, FIELD_SCORE};
        }

        #endregion
    }

    #endregion
}
