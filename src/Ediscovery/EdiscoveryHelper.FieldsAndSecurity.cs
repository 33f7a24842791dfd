/*
 * Builds the search-index field lists for LDAP, client, inventory and user records, plus a map
 * from V2 LDAP attribute names to LDAP index names, and copies security associations onto data
 * sources. Each Get...Fields method builds a new list on every call, so a caller may change the
 * result without affecting later calls. The security methods read associations from a project's
 * client properties, from a client entity or from another data source. They turn these into an
 * UpdateSecurityAssociationRequest with an Add operation and send it through
 * DatasourceHandler.SharingDataSource under the current UserId. ApplySecurityFromDatasource first
 * adds the target's search handlers as extra entities of that same request.
 */
using com.pelvevel.biz.http;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    using AppMsg = global::AppMsg;
    public partial class EdiscoveryHelper:HttpBaseModule
    {
        
        /// <summary>
        /// Returns the index fields for LDAP records. Most string fields have a copy field with a
        /// _SORT-style name, so the same value is also written to a separate field. Five fields are
        /// multi-valued: description, proxy addresses, object class, member-of and service
        /// principal names.
        /// </summary>
        public List<CVSchemaField> GetLDAPFields()
        {
            // A new list is built on every call, so nothing is shared between callers. A field
            // name that also appears as a value in GetLDAPV2FieldsMap must stay spelled the same
            // in both places, or the mapped V2 value points at a field this schema lacks.
            List<CVSchemaField> fields = new List<CVSchemaField>()
            {
                new CVSchemaField(){fieldName=FIELD_DNS_HOSTNAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_DNS_HOSTNAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_NAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_DESCRIPTION,type=TYPE_STRING,multiValued=true,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_DOMAIN,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_DOMAIN_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_OS,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_OS_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_CN,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_CN_SORT}},
                new CVSchemaField(){fieldName="c",type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_COUNTRY_ISO_CODE,FIELD_LDAP_C_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_CO,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_CO_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_COUNTRY_ISO_CODE,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_COUNTRY_ISO_CODE_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_USER_PRINCIPAL_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_USER_PRINCIPAL_NAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_HOME_DIRECTORY,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_HOME_DIRECTORY_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_HOME_DRIVE,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_HOME_DRIVE_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_OBJECT_GUID,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_TITLE,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_TITLE_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_MAIL,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_MAIL_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_EXT_ATTRIB_4,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_EXT_ATTRIB_4_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_EXCHMAIL_BOX_GUID,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_EXCH_ARCHIVE_QUOTA,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_EXCH_ARCHIVE_QUOTA_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_PROXY_ADDRESS,type=TYPE_STRING,multiValued=true,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_SAM_ACCOUNT_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_SAM_ACCOUNT_NAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_OBJECT_CLASS,type=TYPE_STRING,multiValued=true,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_OBJECT_CATEGORY,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_SN,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_SN_sort}},
                new CVSchemaField(){fieldName=FIELD_LDAP_OBJECT_SID,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_GIVEN_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_GIVEN_NAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_DISPLAY_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_DISPLAY_NAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_MEMBER_OF,type=TYPE_STRING,multiValued=true,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_SERVICE_PRINCIPAL_NAME,type=TYPE_STRING,multiValued=true,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_COUNTRY_CODE,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_GROUP_TYPE,type=TYPE_INT,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_DEPARTMENT.ToLower(),type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_DEPARTMENT_SORT.ToLower()}},
                new CVSchemaField(){fieldName=FIELD_LDAP_DISTINGUISHED_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LDAP_LAST_LOGON_TIMESTAMP,type=TYPE_UTC_DATETIME,multiValued=false,indexed=false,searchDefault=false,stored=true},//false fields here cannot search for -+ gt/lt
                new CVSchemaField(){fieldName=FIELD_LDAP_OFFICE_LOCATION,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=false,copyFields=new List<string>(){FIELD_LDAP_OFFICE_LOCATION_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_USER_ACCOUNT_CONTROL,type=TYPE_INT,multiValued=false,indexed=true,searchDefault=false},
                new CVSchemaField(){fieldName=FIELD_LDAP_COMPANY_NAME,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=false,copyFields=new List<string>(){FIELD_LDAP_COMPANY_NAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_LDAP_MANAGED_BY,type=TYPE_STRING,multiValued=false,indexed=true,searchDefault=false,docValues=true,stored=true},

            };
            
            // The list holds 37 entries. The country ISO code field has no V2 key in
            // GetLDAPV2FieldsMap, so it gets its value only through the copy from the literal "c"
            // field.
            return fields;

        }
        
        /// <summary>
        /// Returns the index fields for client records. Only the app type IDs field sets
        /// multiValued, so every other field here keeps the CVSchemaField default for that
        /// property. FIELD_LDAP_OS is declared with the same sort copy as in GetLDAPFields.
        /// </summary>
        public List<CVSchemaField> GetClientFields()
        {
            // Reference, modified and last backup times are declared TYPE_STRING, unlike the LDAP
            // last-logon timestamp, which uses TYPE_UTC_DATETIME.
            List<CVSchemaField> fields = new List<CVSchemaField>()
            {
                new CVSchemaField(){fieldName=FIELD_NET_HOSTNAME,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_NET_HOSTNAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_USERS_NAME,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_USERS_NAME_SORT}},//for ticket 180608-145022
                new CVSchemaField(){fieldName=FIELD_CLIENT_ID,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_CS_HOSTNAME,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_CS_HOSTNAME_SORT}},
                new CVSchemaField(){fieldName=FIELD_JOB_RESULTDIR,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_JOB_RESULTDIR_SORT}},
                new CVSchemaField(){fieldName=FIELD_REF_TIME,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_MODIFIED_TIME,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LOCATION,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_BACKEDUP_STATUS,type=TYPE_INT,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LAST_BACKUP_TIME,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_CI_STATUS,type=TYPE_INT,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_CI_CLOUD_ID,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_R_APP_NAME,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_R_APP_TYPE_IDS,type=TYPE_STRING,indexed=true,multiValued=true,searchDefault=true},//FIELD_R_APP_TYPE_IDS
                new CVSchemaField(){fieldName=FIELD_LDAP_OS,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LDAP_OS_SORT}},
                new CVSchemaField(){fieldName=FIELD_INSTANCETYPE,type=TYPE_INT,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_CLIENTGROUP,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_CLIENTGROUP_SORT}},
                new CVSchemaField(){fieldName=FIELD_OBJECTTYPE,type=TYPE_INT,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_OSSUBTYPE,type=TYPE_STRING,indexed=true,searchDefault=true}

            };
            // Returns the 19 client fields. FIELD_USERS_NAME is declared the same way here and in
            // GetUsersFields.
            return fields;

        }
        /// <summary>
        /// Returns the index fields for inventory records: data source IDs, record types and IP
        /// addresses.
        /// </summary>
        public List<CVSchemaField> GetInventoryFields()
        {
            // The plural IP field is multi-valued with no sort copy. The single IP field is
            // single-valued and copies into its sort field, because a multi-valued field cannot
            // hold one sort key per document.
            List<CVSchemaField> fields = new List<CVSchemaField>()
            {
                
                 new CVSchemaField(){fieldName=FIELD_SOURCE_DATASOURCE_ID,type=TYPE_STRING,indexed=true,multiValued=true,searchDefault=true},
                 new CVSchemaField(){fieldName=FIELD_RECORD_TYPE,type=TYPE_INT,indexed=true,multiValued=true,searchDefault=true},
                 new CVSchemaField(){fieldName=FIELD_IP_ADDRESSES,type=TYPE_STRING,indexed=true,multiValued=true,searchDefault=true},
                 new CVSchemaField(){fieldName=FIELD_IP_ADDRESS,type=TYPE_STRING,indexed=true,multiValued=false,searchDefault=true,copyFields=new List<string>(){FIELD_IP_ADDRESS_SORT}}
             };
            // Returns four fields.
            return fields;
        }
        /// <summary>
        /// Returns the index fields for user records. Name, login, email and user groups get sort
        /// copies; GUID, last login time and enabled state do not.
        /// </summary>
        public List<CVSchemaField> GetUsersFields()
        {
            // The enabled flag and last login time are typed TYPE_STRING, so their values are
            // indexed as text.
            List<CVSchemaField> fields = new List<CVSchemaField>()
            {
                new CVSchemaField(){fieldName=FIELD_USERS_NAME,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_USERS_NAME_SORT}},//for ticket 180608-145022
                new CVSchemaField(){fieldName=FIELD_LOGIN,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_LOGIN_SORT}},
                new CVSchemaField(){fieldName=FIELD_EMAIL,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_EMAIL_SORT}},
                new CVSchemaField(){fieldName=FIELD_USER_GUID,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_LAST_LOGIN_TIME,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_ENABLED,type=TYPE_STRING,indexed=true,searchDefault=true},
                new CVSchemaField(){fieldName=FIELD_USER_GROUPS,type=TYPE_STRING,indexed=true,searchDefault=true,copyFields=new List<string>(){FIELD_USER_GROUPS_SORT}}

            };
            // Returns seven fields.
            return fields;
        }

        /// <summary>
        /// Maps V2 LDAP attribute names (keys) to the index field names used in GetLDAPFields
        /// (values). For example, the key "CountryName" maps to FIELD_LDAP_CO, and FIELD_DEPARTMENT
        /// maps to its own lower-cased form, matching the lower-cased department field in the
        /// schema.
        /// </summary>
        private Dictionary<string, string> GetLDAPV2FieldsMap()
        {
            // A collection initializer calls Add for each pair, so if two key constants ever held
            // the same string, building the dictionary would throw ArgumentException on every
            // call. Two keys are literals rather than constants: "CountryName" and "CountryCode".
            Dictionary<string, string> dictionary = new Dictionary<string, string>()
            {
                {FIELD_DNS_HOSTNAME_V2,FIELD_DNS_HOSTNAME},
                {FIELD_NAME_V2,FIELD_NAME},
                {FIELD_DESCRIPTION_V2,FIELD_DESCRIPTION},
                {FIELD_LDAP_DOMAIN_V2,FIELD_LDAP_DOMAIN},
                {FIELD_LDAP_OS_V2,FIELD_LDAP_OS},
                {FIELD_LDAP_CN_V2,FIELD_LDAP_CN},
                {FIELD_LDAP_C_V2,"c"},
                {"CountryName",FIELD_LDAP_CO},
                {FIELD_LDAP_USER_PRINCIPAL_NAME_V2,FIELD_LDAP_USER_PRINCIPAL_NAME},
                {FIELD_LDAP_HOME_DIRECTORY_V2,FIELD_LDAP_HOME_DIRECTORY},
                {FIELD_LDAP_HOME_DRIVE_V2,FIELD_LDAP_HOME_DRIVE},
                {FIELD_LDAP_OBJECT_GUID_V2,FIELD_LDAP_OBJECT_GUID},
                {FIELD_LDAP_TITLE_V2,FIELD_LDAP_TITLE},
                {FIELD_LDAP_MAIL_V2,FIELD_LDAP_MAIL},
                {FIELD_LDAP_EXT_ATTRIB_4_V2,FIELD_LDAP_EXT_ATTRIB_4},
                {FIELD_LDAP_EXCHMAIL_BOX_GUID_V2,FIELD_LDAP_EXCHMAIL_BOX_GUID},
                {FIELD_LDAP_EXCH_ARCHIVE_QUOTA_V2,FIELD_LDAP_EXCH_ARCHIVE_QUOTA},
                {FIELD_LDAP_PROXY_ADDRESS_V2,FIELD_LDAP_PROXY_ADDRESS},
                {FIELD_LDAP_SAM_ACCOUNT_NAME_V2,FIELD_LDAP_SAM_ACCOUNT_NAME},
                {FIELD_LDAP_OBJECT_CLASS_V2,FIELD_LDAP_OBJECT_CLASS},
                {FIELD_LDAP_OBJECT_CATEGORY_V2,FIELD_LDAP_OBJECT_CATEGORY},
                {FIELD_LDAP_SN_V2,FIELD_LDAP_SN},
                {FIELD_LDAP_OBJECT_SID_V2,FIELD_LDAP_OBJECT_SID},
                {FIELD_LDAP_GIVEN_NAME_V2,FIELD_LDAP_GIVEN_NAME},
                {FIELD_LDAP_DISPLAY_NAME_V2,FIELD_LDAP_DISPLAY_NAME},
                {FIELD_LDAP_MEMBER_OF_V2,FIELD_LDAP_MEMBER_OF},
                {FIELD_LDAP_SERVICE_PRINCIPAL_NAME_V2,FIELD_LDAP_SERVICE_PRINCIPAL_NAME},
                {"CountryCode",FIELD_LDAP_COUNTRY_CODE},
                {FIELD_LDAP_GROUP_TYPE_V2,FIELD_LDAP_GROUP_TYPE},
                {FIELD_DEPARTMENT,FIELD_DEPARTMENT.ToLower()},
                {FIELD_LDAP_DISTINGUISHED_NAME_V2,FIELD_LDAP_DISTINGUISHED_NAME},
                {FIELD_LDAP_LAST_LOGON_TIMESTAMP_V2,FIELD_LDAP_LAST_LOGON_TIMESTAMP},
                {FIELD_LDAP_OFFICE_LOCATION_V2,FIELD_LDAP_OFFICE_LOCATION},
                {FIELD_LDAP_USER_ACCOUNT_CONTROL_V2,FIELD_LDAP_USER_ACCOUNT_CONTROL},
                {FIELD_LDAP_COMPANY_NAME_V2,FIELD_LDAP_COMPANY_NAME},
                {FIELD_LDAP_MANAGED_BY_V2,FIELD_LDAP_MANAGED_BY},
            };


            // 36 pairs. Every value names a field from GetLDAPFields except
            // FIELD_LDAP_COUNTRY_ISO_CODE, which is filled only through the copy field of "c".
            return dictionary;
            
            
        }
        
        /// <summary>
        /// applies client sharing from project to datasource
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="datasourceId"></param>
        /// <param name="fromPJ">indicates to check for properties from project. if false checks for client site properties</param>
        /// <param name="checkBrowseOnly">indicates to apply only view permission</param>
        public void ApplyClientPermissionToDatasource(int clientId, int datasourceId, bool fromPJ = true, bool checkBrowseOnly = false)
        {
            // The same logger is used for every debug message below. The error path and the catch
            // block fetch a logger again through LogUtil.getLogger().
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            // Any exception inside, including one from the sharing call, is logged and swallowed,
            // so the caller never learns whether sharing was applied.
            try
            {
                // Stays null when the project returns no properties. The method then ends with the
                // "not available" log and sends nothing.
                List<AppMsg.SecurityAssociationForEntity> associationForEntity = null;
                AppMsg.UpdateSecurityAssociationRequest updateSecurityAssociationRequest;

                // fromPJ picks the source of the associations: the project's eDiscovery client
                // properties, or the security associations of the client entity itself.
                if (fromPJ)
                {
                    // The second argument is passed as false. Its meaning lies inside
                    // GetEDiscoveryClientProperties_wpr.
                    AppMsg.GetEDiscoveryClientPropertiesResponse resp = GetEDiscoveryClientProperties_wpr(clientId, false);

                    // Null-conditional access makes a null response, null property list or empty
                    // list all take the else branch. Only the first property entry is used, even
                    // if several come back.
                    if (resp?.eDiscoveryClientProp?.Count > 0)
                    {
                        // Any null link in the chain leaves associationForEntity null.
                        associationForEntity = resp.eDiscoveryClientProp[0].eDiscoveryClientInfo?.securityAssociations?.associations;
                    }
                    else
                        logger.DebugLvl(nameof(EdiscoveryHelper) + "::" + nameof(ApplyClientPermissionToDatasource), 1, $"Empty properties from project. Project Id: [{clientId}]");
                }
                else
                {
                    // Asks dmClient for the associations on entity type 3 with the given client
                    // ID, as the current UserId.
                    associationForEntity = new dmClient().GetSecurityAssociationForEntity(UserId, 3, clientId)?.associations;
                }
                
                //create request for the association
                updateSecurityAssociationRequest = new AppMsg.UpdateSecurityAssociationRequest()
                {
                    entityAssociated = new AppMsg.Associations()
                    {
                        entity = new List<CvEntitiesMsg.GenericEntity>()
                        {
                            new CvEntitiesMsg.GenericEntity()
                            {
                                // The only target entity is the data source, addressed by
                                // seaDataSourceId. No handlers are added here, unlike in
                                // ApplySecurityFromDatasource.
                                _type_ = CvEntitiesMsg.EntityType.DATA_SOURCE,
                                seaDataSourceId = datasourceId
                            }
                        }
                    },
                    securityAssociations = new AppMsg.SecurityAssociationForEntityList()
                    {
                        processHiddenPermission = 1,
                        associationsOperationType = AppMsg.ListOperationType.Add, 
                        associations = new List<AppMsg.SecurityAssociationForEntity>()
                    }
                };
                //Security association
                if (associationForEntity?.Count > 0)
                {
                    
                    // Each source association becomes at most one new association for the data
                    // source. An association is dropped when it has no category permission list or
                    // no userOrGroup.
                    foreach (AppMsg.SecurityAssociationForEntity securityAssociation in associationForEntity)
                    {
                        // The nested properties are created up front so that
                        // categoriesPermissionList can be assigned below without null checks.
                        AppMsg.SecurityAssociationForEntity securityassociationForDatasource = new AppMsg.SecurityAssociationForEntity() { properties = new AppMsg.SecurityAssociationProperties() { categoryPermission = new AppMsg.RoleCategoryPermission() { categoriesPermissionList = new List<CvEntitiesMsg.GenericEntity>() } } };
                        // setting permission as list contains. Permission filter will be applied at later place for category permission

                        if (securityAssociation?.properties?.categoryPermission?.categoriesPermissionList != null)
                        {
                            // An association with no user or group is skipped, because the target
                            // association would have no one to grant the permissions to.
                            if (securityAssociation?.userOrGroup != null)
                            {
                                // The same userOrGroup list object is assigned to the new
                                // association, not a new list.
                                securityassociationForDatasource.userOrGroup = securityAssociation?.userOrGroup;
                                // Collects the mapped permission entities for this one user or
                                // group.
                                List<CvEntitiesMsg.GenericEntity> listSearchCatPer = new List<CvEntitiesMsg.GenericEntity>();
                                // Walks the project's category permissions and converts each kept
                                // one into data source permission entities.
                                foreach (CvEntitiesMsg.GenericEntity catPermission in securityAssociation.properties.categoryPermission.categoriesPermissionList)
                                {
                                    // When checkBrowseOnly is false, every permission is kept.
                                    // When it is true, only entries whose permissionId equals 13
                                    // are kept. Example: ids 13 and 20 with checkBrowseOnly true
                                    // keep only 13.
                                    if (!checkBrowseOnly || catPermission.permissionId == 13)
                                    {
                                        // One source permission may map to several entities, so
                                        // the whole returned list is appended.
                                        List<CvEntitiesMsg.GenericEntity> mappingcat = EDiscoveryGetMappingPermissionEntity(catPermission);
                                        // AddRange throws if EDiscoveryGetMappingPermissionEntity
                                        // returns null; the outer catch then logs the exception
                                        // and ends the method.
                                        listSearchCatPer.AddRange(mappingcat);
                                    }
                                    
                                }
                                // If checkBrowseOnly filtered out every permission, the
                                // association is still added with an empty permission list.
                                securityassociationForDatasource.properties.categoryPermission.categoriesPermissionList = listSearchCatPer;
                                
                                // Added even when listSearchCatPer is empty.
                                updateSecurityAssociationRequest.securityAssociations.associations.Add(securityassociationForDatasource);

                            }

                        }

                    }

                    // Runs whenever the source list was non-empty, even if every entry was skipped
                    // above and the request holds no associations.
                    List<AppMsg.GenericEntityResponse> updateSecResp = new DatasourceHandler().SharingDataSource(UserId, updateSecurityAssociationRequest);
                    // Only the first response element is checked. Errors in later elements are not
                    // logged, and a null or empty response counts as success.
                    if (updateSecResp?.Count > 0 && updateSecResp[0].errorCode != 0)
                        LogUtil.getLogger().DebugLvl(nameof(EdiscoveryHelper) + "::" + nameof(ApplyClientPermissionToDatasource), 1, $"Error while sharing [{datasourceId}] , Error [{updateSecResp[0].errorString}]");


                }
                else
                    logger.DebugLvl(nameof(EdiscoveryHelper) + "::" + nameof(ApplyClientPermissionToDatasource), 1, $"Security association is not available for this client: [{clientId}]");

            }
            catch (Exception e)
            {
                // Logs the exception and returns normally, matching the no-throw contract of this
                // method.
                LogUtil.getLogger().logException(nameof(EdiscoveryHelper) + "::" + nameof(ApplyClientPermissionToDatasource), e);
            }
        }

        /// <summary>
        /// Builds a read request for a single entity and returns dmSecurity's associations for it
        /// under the current UserId. Only DATA_SOURCE is passed in this file.
        /// </summary>
        private AppMsg.GetSecurityAssociationResponse GetSecurityAssociationResponse (CvEntitiesMsg.EntityType entityType, int datasourceId)
        {
            // A new dmSecurity instance is created per call; none is kept on the helper.
            dmSecurity dmSecurity = new dmSecurity();

            // processHiddenPermission is set to 1, the same value used by the update requests in
            // this file.
            AppMsg.GetSecurityAssociationRequest getSecurityAssociationRequest = new AppMsg.GetSecurityAssociationRequest() { 
                    processHiddenPermission = 1, entityAssociated= new AppMsg.Associations() { 
                    entity = new List<CvEntitiesMsg.GenericEntity>() {
                        new CvEntitiesMsg.GenericEntity(){ 
                            // The entity type goes in twice, as the enum in _type_ and as its
                            // integer value in entityType. seaDataSourceId carries the ID
                            // whichever type is passed.
                            _type_= entityType, entityType=(int)entityType, seaDataSourceId=datasourceId
                        }
                    }
                
                }
                };

             // The response is returned without null checks; callers handle a null result.
             return dmSecurity.GetSecurityAssociationForEntities(UserId, getSecurityAssociationRequest);
        }

        /// <summary>
        /// Copies the non-creator sharing of sourceDatasourceId onto targetdsId and its search
        /// handlers. Returns null when there is nothing to share. Throws when the source has no
        /// associations or any step fails.
        /// </summary>
        public List<AppMsg.GenericEntityResponse> ApplySecurityFromDatasource(int targetdsId, int sourceDatasourceId)
        {
            // Used as the log tag in all three log calls below.
            string methodName = nameof(EdiscoveryHelper) + ":" + nameof(ApplySecurityFromDatasource);
            // Stays null when no non-creator association exists, so callers must handle a null
            // return as well as a list.
            List<AppMsg.GenericEntityResponse> updateSecResp = null;
            // Every failure, including the "no association" exception thrown inside the try,
            // passes through the catch, where it is logged and rethrown.
            try
            {
                // Reads the current associations of the source data source as the current UserId.
                AppMsg.GetSecurityAssociationResponse getSecurityAssociationResponse = GetSecurityAssociationResponse(CvEntitiesMsg.EntityType.DATA_SOURCE, sourceDatasourceId);
                // Only the first entry of securityAssociations is read. A null response or a null
                // nested list leads to the exception in the else branch.
                if (getSecurityAssociationResponse?.securityAssociations?[0].securityAssociations?.associations != null)
                {

                    // Built before the loop so the loop can append associations directly. The
                    // target data source is the first entity; handlers may be appended later.
                    AppMsg.UpdateSecurityAssociationRequest updateSecurityAssociationRequest = new AppMsg.UpdateSecurityAssociationRequest()
                    {
                        entityAssociated = new AppMsg.Associations()
                        {
                            entity = new List<CvEntitiesMsg.GenericEntity>() {
                        new CvEntitiesMsg.GenericEntity(){
                            // Only seaDataSourceId and _type_ are set here, unlike the read
                            // request, which also sets the integer entityType.
                            seaDataSourceId = targetdsId,
                            _type_ = CvEntitiesMsg.EntityType.DATA_SOURCE
                        }
                    }
                        },
                        securityAssociations = new AppMsg.SecurityAssociationForEntityList()
                        {
                            associationsOperationType = AppMsg.ListOperationType.Add,
                            processHiddenPermission = 1,
                            associations = new List<AppMsg.SecurityAssociationForEntity>()
                        }
                    };

                    // All users and groups are collected here to tell whether any non-creator
                    // sharing exists.
                    AppMsg.SecurityAssociationForEntity associationForEntity = new AppMsg.SecurityAssociationForEntity()
                    {
                        userOrGroup = new List<CvEntitiesMsg.GenericEntity>()
                    };
                    // Example: a source with a creator entry and two shared entries adds two
                    // associations to the request and collects the users of both.
                    foreach (var userOrUGrp in getSecurityAssociationResponse.securityAssociations[0].securityAssociations.associations)
                    {
                        // The explicit comparison with false also skips entries whose properties
                        // are null, so creator associations are never copied onto the target.
                        if (userOrUGrp?.properties != null && userOrUGrp.properties.isCreatorAssociation == false)
                        {
                            // These users are collected only to be counted below; this object is
                            // never sent.
                            foreach (var user in userOrUGrp.userOrGroup)
                            {
                                associationForEntity.userOrGroup.Add(user);
                            }

                            // Each matching entry is sent as its own association, keeping its own
                            // properties. For example, with A on view and then B on edit, A is
                            // sent with view and B with edit.
                            updateSecurityAssociationRequest.securityAssociations.associations.Add(new AppMsg.SecurityAssociationForEntity() { userOrGroup = userOrUGrp.userOrGroup, properties = userOrUGrp.properties });
                        }
                    }

                    // When only creator associations exist, nothing is sent and the method returns
                    // null.
                    if (associationForEntity.userOrGroup.Count > 0)
                    {
                        // Must run before SharingDataSource, because it appends the handler
                        // entities to the same request. The associations are then sent for the
                        // data source and its handlers together.
                        AddHandlersSecurityToUpdateSecurityAssociation(targetdsId, ref updateSecurityAssociationRequest);
                        // The logged count is the data source plus every handler added above.
                        LogUtil.getLogger().DebugLvl(methodName, 4, $"Applying security in datasource [{targetdsId}] totalEntitycount[{updateSecurityAssociationRequest.entityAssociated.entity.Count}]");
                        // The response list is returned to the caller as-is. Unlike
                        // ApplyClientPermissionToDatasource, it is not checked for error codes
                        // here.
                        updateSecResp = new DatasourceHandler().SharingDataSource(UserId, updateSecurityAssociationRequest);
                    }
                    else
                    {
                        // Level 10 debug message, logged when no non-creator sharing exists.
                        LogUtil.getLogger().DebugLvl(methodName, 10, $"No security to apply in datasource [{targetdsId}]");
                    }
                }
                else
                    throw new Exception("No Security association found for the source datasource: " + sourceDatasourceId);
            }
            catch (Exception ex)
            {

                LogUtil.getLogger().logException(methodName, ex);
                // Rethrows as a new plain Exception carrying only the message, so callers see
                // Exception, not the original exception type.
                throw new Exception(ex.Message);
            }

            // Null unless a sharing request was sent.
            return updateSecResp;
        }

        //DCUBE-46218
        public void AddHandlersSecurityToUpdateSecurityAssociation(int datasourceId, ref AppMsg.UpdateSecurityAssociationRequest request)
        {
            // Log tag for the debug message below.
            string methodName = nameof(EdiscoveryHelper) + ":" + nameof(AddHandlersSecurityToUpdateSecurityAssociation);
            // Fetches the handlers of datasourceId as the current UserId. The five zero arguments
            // and the final false are passed unchanged to GetHandlers.
            global::com.pelvevel.biz.sea.DCubeDataContract.SearchHandlerInfoResp searchHandlerInfoResp = new SearchHandler().GetHandlers(UserId, datasourceId, 0, 0, 0, 0, 0, false);
            // With no handler list, the request is left unchanged and no log line is written.
            if (searchHandlerInfoResp?.handlerInfos != null)
            {
                // Written before the loop, so it appears even when no handler qualifies.
                LogUtil.getLogger().DebugLvl(methodName, 4, $"Adding handlers to UpdateSecurityAssociationRequest, dsid [{datasourceId}]");
                // Appends to request.entityAssociated.entity, so the list must already exist, as
                // it does in ApplySecurityFromDatasource.
                foreach (global::com.pelvevel.biz.sea.DCubeDataContract.SearchHandlerInfo handlerinfo in searchHandlerInfoResp.handlerInfos)
                {
                    // Handlers with an ID of zero or below are skipped. Example: IDs 0, 5 and 7
                    // add two entities.
                    if (handlerinfo.handlerId > 0)
                    {
                        // Handlers are addressed by entityType 157 and entityId. Unlike the data
                        // source entity, _type_ is not set.
                        CvEntitiesMsg.GenericEntity gEntity = new CvEntitiesMsg.GenericEntity() { entityType = 157, entityId = handlerinfo.handlerId };
                        // The entity is added to the caller's request object, which is later
                        // passed to SharingDataSource.
                        request.entityAssociated.entity.Add(gEntity);
                    }
                }
            }
                
        }
    }
}
