/*
 * Builds audit records for changes to search data sources, handlers, schemas, data and fields, and
 * for meta info requests. Each public entry point collects a short list of strings from its
 * request. It hands that list to dCubeDatasourceAudit together with a fixed pair of audit message
 * and parameter ids. dCubeDatasourceAudit puts the acting user's name first and passes one
 * operation to dataBaseAuditResponse. UpdateDataSource, UpdateSchema, DeleteData, DeleteField and
 * MetaInfo defer their work through Task.Run and return at once; the other entry points run on the
 * caller's thread. Property values whose names DatasourceHandler.isPropertyParseRequired flags are
 * replaced with xxx before they are recorded, and each public method logs exceptions instead of
 * rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CvManagedLogger;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.sea.DCubeDataContract;
using System.Threading.Tasks;

namespace com.pelvevel.biz.sea
{ 
	/// <summary>
	/// Derives from Audit to get dataBaseAuditResponse and keeps no fields of its own, so a fresh
	/// instance per call, as UpdateFederatedDataSource creates, behaves the same as a shared one.
	/// </summary>
	internal class  DCubeAudit :Audit
	{
        /// <summary>
        /// Labels that GetPropertyMetainfoForAudit puts before each fixed meta info value, giving
        /// entries such as Driver [value] or SQLQuery [query text].
        /// </summary>
        private class Constants {
            public const string sql_select_statement = "SQLQuery";
            public const string username = "InputUserName";
            public const string companyName = "CompanyName";
            public const string driver = "Driver";
            public const string url = "Url";       
        }

        /// <summary>
        /// Handle add/edit datasource audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="req">CreateDataSourceReq req</param>
        public void UpdateDataSource(int userId, CreateDataSourceReq req)
        {
          string methodName = "DCubeAudit:UpdateDataSource";
          try {
            // The task is started and not awaited. This catch only sees failures in scheduling the
            // task; exceptions thrown inside UpdateDataSourceInternal stay in the discarded task
            // and are neither logged here nor seen by the caller.
            Task.Run(()=>UpdateDataSourceInternal(userId, req));
          } catch (Exception e) {
            LogUtil.getLogger().logException(methodName, e);
          }
        }
        
        /// <summary>
        /// Handle add/edit federated datasource audit
        /// </summary>
        /// <param name="userId">User Id</param>
                /// <param name="searchInfo">Federated Search Info</param>
        public static void UpdateFederatedDataSource(int userId, FederatedSearchInfo searchInfo) {
            string methodName = "DCubeAudit:UpdateFederatedDataSource";
            try {
                // Static so callers need no instance. It builds a throwaway DCubeAudit and audits
                // synchronously, unlike UpdateDataSource, so failures inside the internal method
                // do reach this catch.
                new DCubeAudit().UpdateFederatedDataSourceInternal(userId, searchInfo);
            } catch (Exception exp) {
                LogUtil.getLogger().logException(methodName, exp);
            }
        }
        
        /// <summary>
        /// Handle add/edit handler audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="datasourceName">DataSource Name</param>
        /// <param name="info">SearchHandlerInfo</param>
        public void UpdateHandler(int userId, String datasourceName, SearchHandlerInfo info) {
            string methodName = "DCubeAudit:UpdateHandler";
            try {
                // Entries are data source name, handler name, then the whole SearchHandlerInfo
                // serialized to JSON. A null info throws on handlerName, which is only logged, so
                // no record is written.
                List<String> messageLst = new List<String>();
                messageLst.Add(datasourceName);
                messageLst.Add(info.handlerName);
                messageLst.Add(JsonConvert.SerializeObject(info));
                dCubeDatasourceAudit(userId, messageLst, 533, 1556);
            } catch (Exception exp) {
                LogUtil.getLogger().logException(methodName, exp);
            }
        }
        

        
        /// <summary>
        /// Handle add/edit schema audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="info">Datasource info</param>        
        /// <param name="schema">Schema</param>
        public void UpdateSchema(int userId, DataSourceInfo info, String schema) {
            string methodName = "DCubeAudit:UpdateSchema";
            try {
              // Deferred in the same way as UpdateDataSource, so a failure while building the
              // schema record never reaches this catch or the caller.
              Task.Run(()=>UpdateSchemaInternal(userId, info, schema));
            } catch (Exception e) {
              LogUtil.getLogger().logException(methodName, e);
            }
        }
        
        /// <summary>
        /// Handle delete datasource audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="info">SECollectionInfo</param>
        public void DeleteDataSource(int userId, SECollectionInfo info)
        {
            string methodName = "DCubeAudit:DeleteDataSource"; 
            try
            {
                List<String> messageLst = new List<String>();
                // Only the first data source and the computed core name are recorded. With a null
                // info or an empty datasources list the audit is still written, carrying only the
                // user name.
                if (info != null && info.datasources != null && info.datasources.Any())
                {
                    SEDataSource ds = info.datasources[0];
                    messageLst.Add(ds.datasourceName);
                    messageLst.Add(info.computedCoreName);
                }
                dCubeDatasourceAudit(userId, messageLst, 528, 1480);

            }
        catch (Exception exp)
        {
            LogUtil.getLogger().logException(methodName, exp);
        }
        }
        
        /// <summary>
        /// Handle delete handler audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="datasourceName">DataSource Name</param>
        /// <param name="handlerName">Handler Name</param>
        public void DeleteHandler(int userId, String datasourceName, String handlerName) {
            string methodName = "DCubeAudit:DeleteHandler"; 
            try {
                // For DeleteHandler(7, "ds1", "h1"), the record holds the name of user 7, then
                // ds1, then h1. Null names are stored as null entries, so the count of values
                // stays at three.
                List<String> messageLst = new List<String>();
                messageLst.Add(datasourceName);
                messageLst.Add(handlerName);
                dCubeDatasourceAudit(userId, messageLst, 530, 1482);
            } catch (Exception exp) {
                LogUtil.getLogger().logException(methodName, exp);
            }
        }

        /// <summary>
        /// Handle delete data audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="dataSourceName">DataSource Name</param>
        /// <param name="deleteQuery">Delete Query</param>
        public void DeleteData(int userId, String dataSourceName, String deleteQuery) {
            string methodName = "DCubeAudit:DeleteData";
            try {
              // Deferred like the other Task.Run entry points; DeleteDataInternal builds the two
              // entries on a pool thread.
              Task.Run(()=>DeleteDataInternal(userId, dataSourceName, deleteQuery));
            } catch (Exception e) {
              LogUtil.getLogger().logException(methodName, e);
            }
        }
        
        /// <summary>
        /// Handle delete field audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="dataSourceName">DataSource Name</param>
        /// <param name="fieldName">Field Name</param>
        public void DeleteField(int userId, String dataSourceName, String fieldName) {
            string methodName = "DCubeAudit:DeleteField";
            try {
              Task.Run(()=>DeleteFieldInternal(userId, dataSourceName, fieldName));
            } catch (Exception e) {
              LogUtil.getLogger().logException(methodName, e);
            }
        }

        /// <summary>
        /// Handle get Meta info audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="req">SEGenericMetaInfo</param>
        public void MetaInfo(int userId, SEGenericMetaInfo req) {
            string methodName = "DCubeAudit:MetaInfo";
            try {
              // Deferred; failures in MetaInfoInternal, such as a duplicate additional property
              // name, end inside the background task and are not logged by this catch.
              Task.Run(()=>MetaInfoInternal(userId, req));
            } catch (Exception e) {
              LogUtil.getLogger().logException(methodName, e);
            }
        }

        #region Private Functions

        /// <summary>
        /// Handle add/edit federated datasource audit
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="fedSearchInfo">Federated Search Info</param>
        private void UpdateFederatedDataSourceInternal(int userId, FederatedSearchInfo fedSearchInfo) {
            // Nothing is audited without a federated search name. The record uses the same ids as
            // a non-federated data source update. The type entry is the raw enum name
            // SEDS_FEDERATED rather than the printable text GetDataSourceTypePrintableString would
            // give.
            if (fedSearchInfo != null && fedSearchInfo.federateSearchName != null) {
                List<String> messageLst = new List<String>();
                    messageLst.Add(fedSearchInfo.federateSearchName);
                    messageLst.Add(DM2ContentIndexingMsg.SEDSType.SEDS_FEDERATED.ToString());

                    string handlers = null;
                    if (fedSearchInfo.handlerInfos != null) {
                        // Each handler becomes a JSON object with its handler and data source
                        // names and ids. JToken.ToString writes indented JSON, so this entry spans
                        // several lines inside HandlerInfos [ ... ].
                        handlers = new JArray(fedSearchInfo.handlerInfos.Select(
                            handler => new JObject(
                                new JProperty("HandlerName", handler.handlerName),
                                new JProperty("DataSourceName", handler.dataSourceName),
                                new JProperty("HandlerId", handler.handlerId),
                                new JProperty("DataSourceId", handler.dataSourceId))))
                               .ToString();
                    } else {
                        // Placeholder text, so the third entry is still present and reads
                        // HandlerInfos [No handlers infos] when the list is null.
                        handlers = "No handlers infos";
                    }
                    messageLst.Add(string.Format("HandlerInfos [{0}]", handlers));
                    dCubeDatasourceAudit(userId, messageLst, 532, 1484);
            }
        }

        /// <summary>
        /// Handle add/edit datasource audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="req">CreateDataSourceReq req</param>
        private void UpdateDataSourceInternal(int userId, CreateDataSourceReq req)
        {
            List<String> messageLst = new List<String>();
            // A null request or data source writes no record at all, and federated types produce
            // no record from this method.
            if (req != null && req.dataSource != null)
            {
              if (req.dataSource.datasourceType != DM2ContentIndexingMsg.SEDSType.SEDS_FEDERATED)
              {
                  messageLst.Add(req.dataSource.datasourceName);
                  messageLst.Add(GetDataSourceTypePrintableString(req.dataSource.datasourceType));
                  // With null properties an empty third entry is added. With properties that are
                  // all filtered out, no third entry is added, and the record then holds only user
                  // name, data source name and type.
                  if (req.dataSource.properties != null)
                  {
                      List<String> parsedInputProperties = GetPropertyParsedForAudit(req);
                      if (parsedInputProperties != null && parsedInputProperties.Any())
                      {
                          messageLst.Add(string.Join(" ", parsedInputProperties));
                      }
                  }
                  else
                  {
                      messageLst.Add("");
                  }
                  dCubeDatasourceAudit(userId, messageLst, 532, 1484);
              }
            }
        }
        
        /// <summary>
        /// Handle add/edit schema audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="info">Datasource info</param>        
        /// <param name="schema">Schema</param>
        private void UpdateSchemaInternal(int userId, DataSourceInfo info, String schema) {
            // Without info the schema is added first, so it takes the slot the data source name
            // would otherwise hold; the schema itself may be null and is still added.
            List<String> messageLst = new List<String>();
            if (info != null) {
              messageLst.Add(info.dataSourceName);
            }
            messageLst.Add(schema);
            dCubeDatasourceAudit(userId, messageLst, 534, 1486);
        }

        /// <summary>
        /// Handle delete data audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="dataSourceName">DataSource Name</param>
        /// <param name="deleteQuery">Delete Query</param>
        private void DeleteDataInternal(int userId, String dataSourceName, String deleteQuery) {
            // Both values are added as given, nulls included, so the record always carries user
            // name, data source name and query in that order.
            List<String> messageLst = new List<String>();
            messageLst.Add(dataSourceName);
            messageLst.Add(deleteQuery);
            dCubeDatasourceAudit(userId, messageLst, 527, 1479);
        }
        
        /// <summary>
        /// Handle delete field audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="dataSourceName">DataSource Name</param>
        /// <param name="fieldName">Field Name</param>
        private void DeleteFieldInternal(int userId, String dataSourceName, String fieldName) {
            List<String> messageLst = new List<String>();
            messageLst.Add(dataSourceName);
            messageLst.Add(fieldName);
            dCubeDatasourceAudit(userId, messageLst, 529, 1481);
        }

        /// <summary>
        /// Handle get Meta info audit
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="req">SEGenericMetaInfo</param>
        private void MetaInfoInternal(int userId, SEGenericMetaInfo req)
        {
            List<String> messageLst = new List<String>();
            if (req != null)
            {
                // Host name of the search server for the request's cloud id. It falls back to an
                // empty string when no server is found, so the entry positions stay the same.
                CIServer server = SEACommonUtils.getSEAServer(req.cloudId);
                string  hostName = string.Empty;
                if (server != null)
                {
                    hostName = server.hostName;
                }
                messageLst.Add(hostName);
                messageLst.Add(req.type.ToString());
                List<String> metaInfoProperties = GetPropertyMetainfoForAudit(req);
                // All meta info properties are joined with single spaces into one entry, which is
                // empty when none apply. A null request skips all three entries and records only
                // the user name.
                messageLst.Add(string.Join(" ", metaInfoProperties));
            }
            dCubeDatasourceAudit(userId, messageLst, 531, 1483);
        }

        /// <summary>
        /// Calling base class function after validate all input parameters
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="messageLst">lst params</param>
        /// <param name="auditMessageId">auditMessageId</param>
        /// <param name="auditParamId">auditParamId</param>
        private void dCubeDatasourceAudit(int userId, List<String> messageLst, int auditMessageId, int auditParamId)
        {
            // Resolves the user's GUID from the id and then the name from the GUID; that name
            // becomes the first parameter value, ahead of every message entry.
            String userName = dmSecurity.getUserName(dmSecurity.getUserGuidFromUserId(userId));

            DM2AuditOperation auditOperation = new DM2AuditOperation();
            auditOperation.operationMsgId = auditMessageId;
            auditOperation.userId = userId;

            AuditParamDetails audtiParamDetails = new AuditParamDetails();
            audtiParamDetails.paramMsgId = auditParamId;

            // Message entries are copied in order after the user name, nulls included. A null or
            // empty list leaves the user name as the only value. Example: messageLst [ds1, h1]
            // with ids 530 and 1482 gives operation 530 with one parameter block 1482 holding
            // [user name, ds1, h1].
            audtiParamDetails.paramDatas = new List<String>();
            audtiParamDetails.paramDatas.Add(userName);
            
            if (messageLst != null && messageLst.Any()) {
                foreach (String message in messageLst) {
                    audtiParamDetails.paramDatas.Add(message);
                }
            }
        
            auditOperation.paramList = new List<AuditParamDetails>();
            auditOperation.paramList.Add(audtiParamDetails);

            // The operation always carries exactly one parameter block, built above.
            dataBaseAuditResponse(auditOperation);
        }

        /// <summary>
        /// Parse property and filter the proper format to return
        /// </summary>
        /// <param name="req">CreateDataSourceReq req</param>
        private List<String> GetPropertyParsedForAudit(CreateDataSourceReq req)
        {
            // Only reached when properties is non-null. Each remaining property becomes name
            // [value]. Null, empty or [] values are skipped, and flagged names are masked: host
            // with db1 gives host [db1], while a flagged name p gives p [xxx] whatever its value.
            List<String> lstStr = new List<String>();
            foreach (SEProperty prop in req.dataSource.properties) {
                string value = prop.propertyValue;
                if (String.IsNullOrEmpty(value) || value.Equals("[]")) {
                    continue;
                }
                if (DatasourceHandler.isPropertyParseRequired(prop.propertyName)) {
                  value = "xxx";
                }
                lstStr.Add(string.Format("{0} [{1}]", prop.propertyName, value));                
            }
            return lstStr;
        }

        /// <summary>
        /// Parse property and filter the proper format to return
        /// </summary>
        /// <param name="req">SEGenericMetaInfo</param>
        private List<String> GetPropertyMetainfoForAudit(SEGenericMetaInfo req)
        {
            // Fixed fields are added in a set order: user name, company name, url, driver, then
            // query. Each is added only when non-empty, and the additional name-value pairs come
            // after them.
            List<String> lstStr = new List<String>();

            //Username string
            if (!string.IsNullOrEmpty(req.username))
            {
                lstStr.Add(string.Format("{0} [{1}]", Constants.username, req.username));
            }

            //Company name
            if (!string.IsNullOrEmpty(req.companyName))
            {
                lstStr.Add(string.Format("{0} [{1}]", Constants.companyName, req.companyName));
            }

            //url property
            if (!string.IsNullOrEmpty(req.url))
            {
                lstStr.Add(string.Format("{0} [{1}]", Constants.url, req.url));
            }

            //driver
            if (!string.IsNullOrEmpty(req.driver))
            {
                lstStr.Add(string.Format("{0} [{1}]", Constants.driver, req.driver));
            }

            //queryInformation
            if(req.queryInfo != null && !String.IsNullOrEmpty(req.queryInfo.query))
            {
                lstStr.Add(string.Format("{0} [{1}]", Constants.sql_select_statement, req.queryInfo.query));
            }

            //additional properties
            if (req.additionalInfos != null && req.additionalInfos.nameValues != null && req.additionalInfos.nameValues.Count > 0)
            {
                // ToDictionary throws on a duplicate or null name, which aborts the whole meta
                // info record for that request.
                Dictionary<string, string> dic = req.additionalInfos.nameValues.ToDictionary(a => a.name, a => a.value);
                string value = string.Empty;
                foreach (KeyValuePair<string, string> prop in dic)
                {
                    value = prop.Value;
                    // Same masking rule as GetPropertyParsedForAudit, but values are not filtered
                    // here, so a null or empty value appears as name [].
                    if (DatasourceHandler.isPropertyParseRequired(prop.Key))
                    {
                        value = "xxx";
                    }
                    lstStr.Add(string.Format("{0} [{1}]", prop.Key, value));   
                }
            }
            return lstStr;
        }


        /// <summary>
        /// Checks if auditing  is required for datasource type or not
        /// </summary>
        /// <param name="type">DM2ContentIndexingMsg.SEDSType</param>
        /// <returns>True if auditing is required</returns>
        private bool IsDatasourceTypeAudit( DM2ContentIndexingMsg.SEDSType type)
        {
            // Federated and custom types return false; every other type returns true.
            if (type == DM2ContentIndexingMsg.SEDSType.SEDS_FEDERATED ||
                type == DM2ContentIndexingMsg.SEDSType.SEDS_CUSTOM)
            {
                return false;
            }
            return true;
        }

                /// <summary>
        /// Gets datasource type string
        /// </summary>
        /// <param name="type">DM2ContentIndexingMsg.SEDSType</param>
        /// <returns>Printable datasource type</returns>
        private static String GetDataSourceTypePrintableString(DM2ContentIndexingMsg.SEDSType type)
        {
            // Known types map to fixed display text. Every other type falls through to the default
            // case.
            string dataSourceType = null;
            switch (type)
            {
                case DM2ContentIndexingMsg.SEDSType.SEDS_DATABASE:
                    dataSourceType = "Database";
                    break;
                case DM2ContentIndexingMsg.SEDSType.SEDS_CUSTOM:
                    dataSourceType = "Open Data Source";
                    break;
                case DM2ContentIndexingMsg.SEDSType.SEDS_FILESYSTEM:
                    dataSourceType = "File System";
                    break;
                case DM2ContentIndexingMsg.SEDSType.SEDS_PROXY_HTTP:
                    dataSourceType = "Web Site";
                    break;
                case DM2ContentIndexingMsg.SEDSType.SEDS_CVS_PST:
                    dataSourceType = "CSV";
                    break;
                case DM2ContentIndexingMsg.SEDSType.SEDS_LDAP:
                    dataSourceType = "LDAP";
                    break;
                case DM2ContentIndexingMsg.SEDSType.SEDS_GENERIC_HTTP_CONNECTOR:
                    dataSourceType = "HTTP";
                    break;
                default:
                   // Fallback: the enum name is lowercased and then title-cased with the current
                   // thread's culture, so this text can differ between cultures.
                   System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                   System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;
                   dataSourceType = textInfo.ToTitleCase(type.ToString().ToLower());
                    break;
            }
            return dataSourceType;
        }
        #endregion
    }
}
