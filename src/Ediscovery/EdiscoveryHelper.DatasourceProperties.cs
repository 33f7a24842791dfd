/*
 * Creates eDiscovery pseudo clients and builds the property lists, schema updates and crawl
 * requests for the data sources behind an inventory. CreateClient raises the
 * SubmitCreatePseudoClient event and parses the XML reply. It then links the new client id to the
 * inventory's metadata and starts edge drive setup in the background. The property builders read
 * the commcell SQL access info or an ExchangeOnline name server and re-encode decrypted secrets as
 * Base64. CreateClientDataSource, StartCrawl and StartWebServerCrawl use these lists to create,
 * start or refill data sources under the current UserId.
 */
using com.pelvevel.biz.http;
using TaskMgr = TMMsgMsg;
using App = AppMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Db.Types;
using DM2WebLib.Msg;
using DM2WebLib.Base;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using XmlManagedMsg;
using com.pelvevel.biz.sea.v11.SEACommon;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.com.pelvevel.biz.sea;
using DM2WebLib.Commands;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.util;
using CvEntitiesMsg;
using com.pelvevel.biz.util.net.msg.response;
using DM2WebLib.Web.Entities;
using System.Web;
using com.pelvevel.biz.view;
using Newtonsoft.Json;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>
        /// Returns the parsed create response, or null when the event reply is blank, has an
        /// unrecognised tag, or cannot be decoded. Any exception, including a missing plan, is
        /// logged and rethrown to the caller. Post-create steps, such as the federated entry and
        /// the metadata update, run only when the response carries a client entity.
        /// </summary>
        public AppMsg.CreatePseudoClientResponse CreateClient(AppMsg.CreatePseudoClientRequest configRequest)
        {

            string functionName = "EdiscoveryHelper:CreateClient";
            AppMsg.CreatePseudoClientResponse response = null;
            try
            {
                #region Add edge role to index server
                // The plan is checked before any user or client is created, so a request without a
                // plan fails before anything is changed.
                if(configRequest.clientInfo.plan != null)
                {
                    AddEdgeRoleToIndexServer(configRequest.clientInfo.plan.planId);
                }
                else
                {
                    // This exception is caught by the outer handler below, which logs it and
                    // rethrows it unchanged.
                    throw new Exception("Plan is not passed.");
                }
                #endregion

                EDiscoveryUser eDiscoveryUser = new EDiscoveryUser();
                // The handler is attached before CreateDummyEDiscoveryUser runs, so it is in place
                // for any SubmitCreateUser raised during that call.
                eDiscoveryUser.SubmitCreateUser += new CreateUserEventHandler(OnCreateUserRaised);
                var ediscDummyUser = eDiscoveryUser.CreateDummyEDiscoveryUser(configRequest.entity.clientName);
                string strResponse = string.Empty;
                // The whole association object is replaced when either the associations or their
                // user capabilities are null. Associations supplied with capabilities are left as
                // given, without the current user or the dummy user.
                if (configRequest.clientInfo.edgeDrivePseudoClientProperties.edgeDriveAssociations == null ||
                    configRequest.clientInfo.edgeDrivePseudoClientProperties.edgeDriveAssociations.userCapabilities == null)
                {
                    // The default grants capabilities to two users: the calling user (by UserId)
                    // and the dummy eDiscovery user just created.
                    AppMsg.EdgeDriveAssociation edgeDriveAssociations = new AppMsg.EdgeDriveAssociation()
                    {
                        userCapabilities = new List<AppMsg.UserCapability>
                    {
                        new AppMsg.UserCapability()
                        {
                            user = new UserEntity()
                            {
                                userId = UserId
                            }
                        },
                        new AppMsg.UserCapability()
                        {
                            user = ediscDummyUser
                        }
                    }
                    };
                    configRequest.clientInfo.edgeDrivePseudoClientProperties.edgeDriveAssociations = edgeDriveAssociations;
                }
                // The request, possibly carrying the default associations set above, is handed to
                // whatever handler is attached to SubmitCreatePseudoClient. The reply is an XML
                // string.
                strResponse = OnCreatePseudoClientEvent(configRequest);
                LogUtil.getLogger().DebugLvl(functionName, 4, "Response from the create client [{0}] ", new object[] { strResponse });
                if (!string.IsNullOrWhiteSpace(strResponse))
                {
                    Enum tag = XMLDecoder.getTagType(strResponse);
                    if (tag != null)
                    {
                        // The decoded tag is compared by its hash code with the
                        // create-pseudo-client response tag. Any other tag leaves response null
                        // and logs nothing further.
                        if (tag.GetHashCode() == (int)TaskMgr.CVTMMsgTags.TM_CMD_CREATEPSEUDOCLIENT_RSP)
                        {
                            response = new AppMsg.CreatePseudoClientResponse();
                            XmlManagedMsg.XMLDecoder.ReadXml(strResponse, response);
                            // ReadXml fills the object in place. A reply without response.entity
                            // is only logged, and the partially filled object is still returned.
                            if (response != null && response.response != null && response.response.entity != null)
                            {
                                LogUtil.getLogger().DebugLvl(functionName, 4, "Client created clientId [{0}]", new object[] { response.response.entity.clientId });

                                // Edge drive configuration for the dummy user runs on the thread
                                // pool and is never awaited. Its exceptions are logged inside the
                                // task, because nothing else would observe them, and CreateClient
                                // returns without waiting for it.
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        ConfigureEdgeDrive(ediscDummyUser.userId);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogUtil.getLogger().logException(functionName, ex);
                                    }
                                });

                                // The inventory steps run only when eDiscoveryInfo and its
                                // inventoryDataSource are both present. Without them, the client
                                // is created but not linked to any inventory.
                                if(configRequest.clientInfo.edgeDrivePseudoClientProperties.eDiscoveryInfo != null  && 
                                   configRequest.clientInfo.edgeDrivePseudoClientProperties.eDiscoveryInfo.inventoryDataSource != null) {
                                    int seaInventoryDsId = configRequest.clientInfo.edgeDrivePseudoClientProperties.eDiscoveryInfo.inventoryDataSource.seaDataSourceId;
                                    ediscoveryMetadata ediscMetaData = GetDataSourceEdiscoveryProperty(seaInventoryDsId);
                                    if(ediscMetaData != null)
                                    {
                                        // usedByClients may come back null, so it is created
                                        // before the new client id is appended. Repeated calls for
                                        // the same client add the id again, because nothing checks
                                        // for duplicates.
                                        if(ediscMetaData.usedByClients == null)
                                        {
                                            ediscMetaData.usedByClients = new List<int>();
                                        }
                                        ediscMetaData.usedByClients.Add(response.response.entity.clientId);
                                    }

                                    // When GetDataSourceEdiscoveryProperty returned null, only the
                                    // federated client entry is made; the cloud id and the metadata
                                    // update are skipped.
                                    if (ediscMetaData != null)
                                    {
                                        // SetCloudId is called before CreateEmptyClientFederated,
                                        // so the cloud id from the inventory metadata is already
                                        // set when the federated entry is made.
                                        SetCloudId(ediscMetaData.cloudId);
                                    }
                                    CreateEmptyClientFederated(configRequest.entity.clientName, response.response.entity.clientId);
                                    if (ediscMetaData != null)
                                    {
                                        // The metadata, now holding the new client id, is written
                                        // back last, after the federated entry exists.
                                        UpdateInventoryMetadata(seaInventoryDsId, ediscMetaData);
                                    }
                                }
                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl(functionName, 1, "either createclient response is null or the  createclient entity is null");
                            }
                        }


                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 1, "Failed while creating PseudoClient[{0}] ", new object[] { strResponse });

                    }

                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "Failed while creating PseudoClient, empty response");
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
                throw;
            }
          
            return response;
        }
        /// <summary>
        /// When no handler is attached, the ?. skips the invoke and whatever CreateClientResponse
        /// the new args hold is returned. CreateClient treats a null or blank value as failure.
        /// </summary>
        private string OnCreatePseudoClientEvent(AppMsg.CreatePseudoClientRequest request)
        {
            CreateClientEventArgs eventArgs = new CreateClientEventArgs(request);
            SubmitCreatePseudoClient?.Invoke(this, eventArgs);
            return eventArgs.CreateClientResponse;
        }
        /// <summary>
        /// Builds a single eDiscovery property whose value is the JSON text "{}", set under both
        /// the plain and the SEA property name.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetInventoryDatasourceProperties()
        {
            string sea_ids_string = "{}";
            List<DM2ContentIndexingMsg.SEProperty> seProperties = new List<DM2ContentIndexingMsg.SEProperty>
            {
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyNameSEA = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyValue = sea_ids_string
                }
            };
            return seProperties;
        }

        /// <summary>
        /// Decrypts the value with dmConf, then Base64-encodes the UTF-8 bytes of the plain text.
        /// For example, a value that decrypts to "abc" yields "YWJj". It throws on blank input or
        /// when decryption returns a blank string, so callers never receive null.
        /// </summary>
        private string GetBase64StringFromEncryptedValue(string value)
        {
            string resultString = null;
            if (!string.IsNullOrWhiteSpace(value))
            {
                int length = value.Length;
                // DecryptInputString receives the input length by reference, set to the full
                // length of the encrypted string.
                resultString = dmConf.DecryptInputString(value,ref length);
                if (!string.IsNullOrWhiteSpace(resultString))
                {
                    resultString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(resultString));
                }
                else
                {
                    throw new Exception("GetBase64StringFromEncryptedValue: Unable to decrypt.");
                }
            }
            else
            {
                throw new Exception("GetBase64StringFromEncryptedValue: empty string is passed");
            }
            return resultString;
        }

        /// <summary>
        /// Builds the JDBC connection properties for the commcell database: URL, user name, Base64
        /// password and driver class. Every failure is logged and then rethrown as a new Exception
        /// whose message is the fixed text followed directly by the original message, with no
        /// separator.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetCommcellProperties()
        {
            string functionName = "EdiscoveryHelper:GetClientDatasourceProperties";
            List<DM2ContentIndexingMsg.SEProperty> seProperties = null;
            try
            {
                SECommcellHandler seCHandler = new SECommcellHandler();
                int cmCellId = 0;
                // A COMMCELL_ID that fails to parse leaves cmCellId at 0, so both unparsable and
                // non-positive ids reach the throw below.
                Int32.TryParse(COMMCELL_ID, out cmCellId);
                if (cmCellId <= 0)
                {
                    throw new Exception("Error converting COMMCELL_ID");
                }
                SECommcellInfoResp cCommInfoResp = seCHandler.GetSECommcell(UserId, cmCellId, false, true);
                if (cCommInfoResp != null && cCommInfoResp.commcellList != null && cCommInfoResp.commcellList.Count > 0)
                {
                    // Only the first commcell in the list is used. Host, SQL instance and access
                    // info all come from that one entry.
                    string sqlInstance = cCommInfoResp.commcellList[0].sqlInstance;
                    string hostName = cCommInfoResp.commcellList[0].CCHostName;
                    DBInfo dbInfo = dmConf.GetDecryptStringSqlAccessInfo(cCommInfoResp.commcellList[0].sqlAccessInfo);
                    string sqlURL = string.Format("jdbc:sqlserver://{0};instanceName={1};databaseName={2}", hostName, sqlInstance, "CommServ");
                    string password = GetBase64StringFromEncryptedValue(dbInfo.sCred);
                    //from sqlAccessInfo                    
                    if(dbInfo != null)
                    {
                        seProperties = new List<DM2ContentIndexingMsg.SEProperty>
                        {
                            new DM2ContentIndexingMsg.SEProperty()
                            {
                                propertyName = EdiscoveryHelper.URL,
                                propertyValue = sqlURL
                            },
                            new DM2ContentIndexingMsg.SEProperty()
                            {
                                propertyName = EdiscoveryHelper.PROPERTY_USER_NAME,
                                propertyValue = dbInfo.sUser
                            },
                            new DM2ContentIndexingMsg.SEProperty()
                            {
                                propertyName = EdiscoveryHelper.PROPERTY_PASSWORD,
                                propertyValue = password
                            },
                             new DM2ContentIndexingMsg.SEProperty()
                            {
                                propertyName = "driver",
                                propertyValue = "com.microsoft.sqlserver.jdbc.SQLServerDriver"
                            }
                        };
                    }

                }
                else
                {
                    throw new Exception("Error getting SECommcellInfoResp");
                } 
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
                throw new Exception("Error getting commcell properties." + ex.Message);
            }
            return seProperties;
        }

        /// <summary>
        /// Property set for the client data source: the SQL select statement, the serialized
        /// metadata, the root-entity field rule, and then the commcell connection properties
        /// appended at the end. A null metadata argument produces a property whose value is null.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetClientDatasourceProperties(ediscoveryMetadata ediscMetaData)
        {
            string functionName = "EdiscoveryHelper:GetClientDatasourceProperties";
            string eDiscMetaDataString = null;
            if (ediscMetaData != null)
            {
                eDiscMetaDataString = JsonConvert.SerializeObject(ediscMetaData);
            }

            // This JSON tells the consumer to split the r_appTypeIds column on commas, so "1,2"
            // becomes two values.
            string rootEntityFields = "[{ \"column\":\"r_appTypeIds\",\"splitBy\":\",\"}]";
            // The UserId is formatted into the SP_GET_CLIENTS template, so the query is scoped to
            // the calling user. It is logged only at debug level 10.
            string sql_select_statement = string.Format(EdiscoveryHelper.SP_GET_CLIENTS, UserId);
            LogUtil.getLogger().DebugLvl(functionName, 10, "Query used [{0}]", new object[] { sql_select_statement });

            var properties = new List<DM2ContentIndexingMsg.SEProperty>
            {
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = PROPERTY_SQL_SELECT_STATEMENT,
                    propertyValue = sql_select_statement,
                    propertyNameSEA = PROPERTY_SQL_SELECT_STATEMENT
                },
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyNameSEA = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyValue = eDiscMetaDataString
                },
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = EdiscoveryHelper.PROPERTY_ROOT_ENTITY_FIELDS,
                    propertyNameSEA = EdiscoveryHelper.PROPERTY_ROOT_ENTITY_FIELDS,
                    propertyValue = rootEntityFields
                }
            };

            properties.AddRange(GetCommcellProperties());
            return properties;
        }

        /// <summary>
        /// Reduced variant of GetClientDatasourceProperties: only the serialized metadata plus the
        /// common properties. The select statement is still built and logged here but is not added
        /// to the list, and no commcell connection properties are fetched.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetClientDatasourcePropertiesV2(ediscoveryMetadata ediscMetaData)
        {
            string functionName = "EdiscoveryHelper:GetClientDatasourceProperties";
            string eDiscMetaDataString = null;
            if (ediscMetaData != null)
            {
                eDiscMetaDataString = JsonConvert.SerializeObject(ediscMetaData);
            }

            string sql_select_statement = string.Format(EdiscoveryHelper.SP_GET_CLIENTS, UserId);
            LogUtil.getLogger().DebugLvl(functionName, 10, "Query used [{0}]", new object[] { sql_select_statement });

            var properties = new List<DM2ContentIndexingMsg.SEProperty>
            {
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = PROPERTY_EDISCOVERYPROPERTY,
                    propertyNameSEA = PROPERTY_EDISCOVERYPROPERTY,
                    propertyValue = eDiscMetaDataString
                }
            };

            properties.AddRange(GetDSCommonProperties());

            return properties;
        }

        /// <summary>
        /// Returns one property, "appname", whose value is GDPR. Both V2 property builders append
        /// it.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetDSCommonProperties()
        {
            return new List<DM2ContentIndexingMsg.SEProperty>
            {
                new DM2ContentIndexingMsg.SEProperty
                {
                   propertyName=  "appname",
                   propertyValue =GDPR
                }
            };
        }

        /// <summary>
        /// Maps the flag onto the option-based overload: true sends STOP, false sends START.
        /// </summary>
        public int StartCrawl(List<int> datasourceList, bool stopJob = false)
        {
            return StartCrawl(datasourceList, stopJob ? StartCrawlOption.STOP : StartCrawlOption.START);
        }

        /// <summary>
        /// Sends one job request per data source and keeps going after per-source errors. retVal is
        /// reassigned on every iteration, so the result reflects only the last data source
        /// processed. An empty list returns the initial 1007 unchanged.
        /// </summary>
        public int StartCrawl(List<int> datasourceList, StartCrawlOption option)
        {
            var functionName = "EdiscoveryHelper:StartCrawl";
            int retVal = 1007;
            try
            {

                foreach (int datasourceId in datasourceList)
                {
                    DatasourceHandler dsHandler = new DatasourceHandler();
                    // START and STOP use the plain job call, with the stop flag taken from the
                    // option. Every other option sends a crawl parameter instead. The
                    // incremental-scan value is "true" only for INCREMENTAL_START and "false" for
                    // any other option.
                    DM2ContentIndexingMsg.SEJobResp jobResp = (option == StartCrawlOption.START || option == StartCrawlOption.STOP) ?
                                dsHandler.JobOperation(UserId, datasourceId, option == StartCrawlOption.STOP, 0) :
                                dsHandler.JobOperation(UserId, datasourceId, false, new JobRequestParams
                                {
                                    crawlParamList = new List<NameValuePair>()
                                    {
                                        new NameValuePair {key = EdiscoveryHelper.PROPERTY_DO_INCREMENTALSCAN, value = option == StartCrawlOption.INCREMENTAL_START ? "true" : "false"}
                                    }
                                });

                    // Only an errorCode above 0 counts as failure. A null response or a null error
                    // is treated as success.
                    if (jobResp != null && jobResp.error != null && jobResp.error.errorCode > 0)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 1, "Failed to start the crawling for dsID[{0}], Error[{1}], continuing", new object[] { datasourceId, jobResp.error.errLogMessage });
                        retVal = 1015;
                    }
                    else
                    {
                        retVal = 0;
                        LogUtil.getLogger().DebugLvl(functionName, 2, "Successfully started the crawling for dsID[{0}]", new object[] { datasourceId });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop early. It is logged rather than rethrown, and the
                // value set by the last completed iteration is returned.
                LogUtil.getLogger().logException(functionName, ex);
            }

            return retVal;
        }
        /// <summary>
        /// Runs StartWebServerCrawl on the thread pool with the default deleteExistingData of true.
        /// The task is not returned, so callers cannot wait for it. Its exceptions are logged
        /// inside the task, and the debug line is written only after the crawl has finished.
        /// </summary>
        public void StartWebServerCrawlAsync(int inventoryId, List<BaseDataProvider> dataProviders)
        {
            Task task = new TaskFactory().StartNew(() =>
            {
                try
                {
                    StartWebServerCrawl(inventoryId, dataProviders);
                    LogUtil.getLogger().DebugLvl("EdiscoveryHelper:StartWebServerCrawlAsync", 2, "Calling StartWebServerCrawl ");
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException("EdiscoveryHelper:StartWebServerCrawlAsync", ex);
                }
            });
        }
        /// <summary>
        /// The inventory upgrade runs first, and its failure is only logged, so the crawl still
        /// proceeds. When deleteExistingData is false, only the upgrade runs and no provider is
        /// crawled.
        /// </summary>
        public void StartWebServerCrawl(int inventoryId, List<BaseDataProvider> dataProviders, bool deleteExistingData = true)
        {
            try
            {
                AbstractEDiscoveryUpgrade upgrade = AbstractEDiscoveryUpgrade.GetUpgradeEntityType(UpgradeEntityType.INVENTORY, this, UserId);
                upgrade?.Upgrade(inventoryId);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("EdiscoveryHelper:StartWebServerCrawl", ex);
            }

            if (deleteExistingData)
            {
                foreach (BaseDataProvider dataProvider in dataProviders)
                {
                    DatasourceHandler dsHandler = new DatasourceHandler();
                    // All existing data of the provider's data source is deleted first. The
                    // provider is crawled only when the delete reports errorCode 0, so a failed
                    // delete skips that provider and moves on to the next.
                    DM2ContentIndexingMsg.Error err = dsHandler.DeleteDatasourceData(UserId, dataProvider.DataSourceId, SELECT_ALL, true, true);
                    if (err.errorCode == 0)
                    {
                        // Client and user providers get their schema fields replaced before
                        // crawling. Any other provider type keeps its own CVSchemaFields.
                        if (dataProvider is EDiscoveryClientsDataProvider)
                        {
                            dataProvider.CVSchemaFields = GetClientFields();
                        }
                        else if (dataProvider is EDiscoveryUsersDataProvider)
                        {
                            dataProvider.CVSchemaFields = GetUsersFields();
                        }
                        // Each provider gets a new pipeline carrying the current UserId. DoCrawl
                        // runs synchronously, so providers are crawled one after another.
                        new SqlDataPipeline()
                        {
                            UserId = UserId
                        }.DoCrawl(dataProvider);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl("StartWebServerCrawl", 1, "Failed to start the crawling for dsID[{0}], Error[{1}]", new object[] { dataProvider.DataSourceId, err.errLogMessage });
                    }
                }
            }
        }
        /// <summary>
        /// Same layout as the client properties, but built from the SP_USERS_USERGROUPS template
        /// and without the root-entity field rule. It also appends the commcell connection
        /// properties.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetUsersDatasourceProperties(ediscoveryMetadata ediscMetaData)
        {
            string functionName = "EdiscoveryHelper:GetUsersDatasourceProperties";
            string eDiscMetaDataString = null;
            if (ediscMetaData != null)
            {
                eDiscMetaDataString = JsonConvert.SerializeObject(ediscMetaData);
            }
            string sql_select_statement = string.Format(EdiscoveryHelper.SP_USERS_USERGROUPS, UserId);
            LogUtil.getLogger().DebugLvl(functionName, 10, "Query used [{0}]", new object[] { sql_select_statement });

            List<DM2ContentIndexingMsg.SEProperty> seProperties = new List<DM2ContentIndexingMsg.SEProperty>
            {
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = EdiscoveryHelper.PROPERTY_SQL_SELECT_STATEMENT,
                    propertyValue = sql_select_statement,
                    propertyNameSEA = EdiscoveryHelper.PROPERTY_SQL_SELECT_STATEMENT
                },
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyNameSEA = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyValue = eDiscMetaDataString
                }
            };
            seProperties.AddRange(GetCommcellProperties());
            return seProperties;
        }

        /// <summary>
        /// Reduced user variant: only the serialized metadata plus the common appname property. The
        /// user and group query is built and logged but not added to the list.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetUsersDatasourcePropertiesV2(ediscoveryMetadata ediscMetaData)
        {
            string functionName = "EdiscoveryHelper:GetUsersDatasourceProperties";
            string eDiscMetaDataString = null;
            if (ediscMetaData != null)
            {
                eDiscMetaDataString = JsonConvert.SerializeObject(ediscMetaData);
            }
            string sql_select_statement = string.Format(EdiscoveryHelper.SP_USERS_USERGROUPS, UserId);
            LogUtil.getLogger().DebugLvl(functionName, 10, "Query used [{0}]", new object[] { sql_select_statement });

            List<DM2ContentIndexingMsg.SEProperty> seProperties = new List<DM2ContentIndexingMsg.SEProperty>
            {
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyNameSEA = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                    propertyValue = eDiscMetaDataString
                }
            };
            seProperties.AddRange(GetDSCommonProperties());

            return seProperties;
        }

        /// <summary>
        /// Looks up a name server by its connect name among the ExchangeOnline mapping services,
        /// with passwords included. It returns null when nothing matches, when the list is empty,
        /// or when any step throws.
        /// </summary>
        private AppMsg.UMDSProvider GetUMDSProvider(string namedServer)
        {
            // The request XML carries the user and locale ids in its header. The reply is decoded
            // into a fresh response object, and only providers of the ExchangeOnline service type
            // are copied into the returned list.
            EVGuiMsg.UMDSProviderListResp GetNamedServers(int userId, int localeId, bool retrievePassword)
            {
                var eVGuiUmdsProviderResp = new EVGuiMsg.UMDSProviderListResp();
                var allUmdsProvidersResp = new EVGuiMsg.UMDSProviderListResp();
                var umds = new EVGuiMsg.UMDSProviderListReq
                {
                    header = new EVGuiMsg.Header { localeId = (uint)localeId, userId = (uint)userId },
                    getPassword = retrievePassword
                };
                string request = DM2WebLib.XMLHelper.encode(umds);
                XMLDecoder.ReadXml(new dbEdiscovery().GetNamedServer(userId, localeId, request), eVGuiUmdsProviderResp);
                allUmdsProvidersResp.providers = new List<AppMsg.UMDSProvider>();
                if (eVGuiUmdsProviderResp != null && eVGuiUmdsProviderResp.providers != null)
                {
                    foreach (AppMsg.UMDSProvider provider in eVGuiUmdsProviderResp.providers)
                    {
                        if (provider.serviceType == (int)AppEnum.MappingServiceType.ExchangeOnline)
                        {
                            allUmdsProvidersResp.providers.Add(provider);
                        }
                    }
                }
                return allUmdsProvidersResp;
            };
            string functionName = "EdiscoveryHelper:GetUMDSProvider";
            AppMsg.UMDSProvider umdsProvider = null;
            try
            {
                //Getting all mapping services and then filter only ExchangeOnline type services
                var allNamedServers = GetNamedServers(UserId, LocaleId, true);
                if (allNamedServers != null && allNamedServers.providers != null && allNamedServers.providers.Count > 0)
                {
                    //comparison is not case insensitive because there can be two named servers with the same name with different cases
                    umdsProvider = allNamedServers.providers.Find(x => x.connectName.CompareTo(namedServer) == 0);
                    if (umdsProvider == null)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 2, "umdsproviders not found [{0}]", new object[] { namedServer });
                    }
                }
                else
                {

                    LogUtil.getLogger().DebugLvl(functionName, 2, "Empty umdsproviders list from data");
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }
            return umdsProvider;
        }

        /// <summary>
        /// Builds LDAP connection properties from the named server: user name, domain, Base64
        /// password, search base list and secure flag. An access node and its field map are added
        /// when an LDAP proxy is enabled, then lookup params, then the serialized metadata. It
        /// returns null when no provider is found or when an exception occurs before the list
        /// exists. An exception after that returns the list as far as it was built.
        /// </summary>
        public List<DM2ContentIndexingMsg.SEProperty> GetLDAPDatasourceProperties(string namedServer, ediscoveryMetadata ediscMetaData, int inventoryDatasourceId)
        {
            string functionName = "EdiscoveryHelper:GetLDAPDatasourceProperties";
            List<DM2ContentIndexingMsg.SEProperty> seProperties = null;
            try
            {

                string userName = string.Empty;
                string passoword = string.Empty;
                string searchBaseList = string.Empty;
                AppMsg.UMDSProvider umdsProvider = GetUMDSProvider(namedServer);
                if (umdsProvider != null)
                {
                    // User name rules, in order: a login that already contains a backslash is used
                    // as is. Otherwise a non-blank short domain name gives "CORP\svc" for login
                    // "svc" and domain "CORP". Otherwise the named server is appended, so "svc" on
                    // server "ad1" gives "svc@ad1".
                    if (umdsProvider.login.IndexOf("\\") >= 0)
                    {

                        userName = umdsProvider.login;
                    }
                    else if (umdsProvider.shortName != null && !string.IsNullOrWhiteSpace(umdsProvider.shortName.domainName))
                    {

                        userName = string.Format("{0}\\{1}", umdsProvider.shortName.domainName, umdsProvider.login);
                    }
                    else
                    {
                        userName = string.Format("{0}@{1}", umdsProvider.login, namedServer);
                    }
                    // A blank or undecryptable password throws here, before the list is created,
                    // so the method returns null.
                    passoword = GetBase64StringFromEncryptedValue(umdsProvider.password);

                    seProperties = new List<DM2ContentIndexingMsg.SEProperty>
                    {
                        new DM2ContentIndexingMsg.SEProperty()
                        {
                            propertyName = EdiscoveryHelper.PROPERTY_USER_NAME,
                            propertyNameSEA = EdiscoveryHelper.PROPERTY_USER_NAME,
                            propertyValue = userName
                        },
                        new DM2ContentIndexingMsg.SEProperty()
                        {
                            propertyName = EdiscoveryHelper.PROPERTY_DOMAIN,
                            propertyNameSEA = EdiscoveryHelper.PROPERTY_DOMAIN,
                            propertyValue = namedServer
                        },
                        new DM2ContentIndexingMsg.SEProperty()
                        {
                            propertyName = EdiscoveryHelper.PROPERTY_PASSWORD,
                            propertyNameSEA = EdiscoveryHelper.PROPERTY_PASSWORD,
                            propertyValue = passoword
                        },
                        new DM2ContentIndexingMsg.SEProperty()
                        {
                            propertyName = EdiscoveryHelper.PROPERTY_SEARCHBASELIST,
                            propertyNameSEA = EdiscoveryHelper.PROPERTY_SEARCHBASELIST,
                            propertyValue = searchBaseList
                        },
                        new DM2ContentIndexingMsg.SEProperty()
                        {
                            propertyName = EdiscoveryHelper.PROPERTY_IS_SECURE_LDAP,
                            propertyNameSEA = EdiscoveryHelper.PROPERTY_IS_SECURE_LDAP,
                            propertyValue = umdsProvider.useSecureLdap == 1 ? "true" : "false"
                        },
                    };

                    bool isAccessNodeRequired = false;
                    // The proxy path applies only when tppm is present, is of LDAP type and is
                    // enabled.
                    var isLDAPProxyEnabled = umdsProvider.tppm != null && umdsProvider.tppm.tppmType == AppMsg.TPPMType.LDAP && umdsProvider.tppm.enable;
                    if (isLDAPProxyEnabled)
                    {
                        AppMsg.FirewallTPPMProxyInformation firewallTPPMProxyInformation = umdsProvider.tppm.proxyInformation;
                        // here if firewallTPPMProxyInformation or  firewallTPPMProxyInformation.adProxyList is NULL then clientIds
                        // infered to be NULL. Then accessLDAPClients is empty and a default access node will be present
                        // as per GetValidLDAPAccessNode logic of ' IF there are no proxy enabled clients, select any random client with ldap enabled.')
                        List<int> clientIds = firewallTPPMProxyInformation?.adProxyList?.Select(client => client.clientId).ToList();
                        if (clientIds != null)
                        {
                            int clientId = new dmClient().GetValidLDAPAccessNode(clientIds);
                            // Only a positive client id counts as an access node. Otherwise no
                            // access node property is added and isAccessNodeRequired stays false.
                            if (clientId > 0)
                            {
                                isAccessNodeRequired = true;

                                //Add custom field indicating clientId
                                var accessNodeProperty = new DM2ContentIndexingMsg.SEProperty()
                                {
                                    propertyName = EdiscoveryHelper.PROPERTY_ACCES_NODE_CLIENT_ID,
                                    propertyNameSEA = EdiscoveryHelper.PROPERTY_ACCES_NODE_CLIENT_ID,
                                    propertyValue = clientId.ToString()
                                };
                                seProperties.Add(accessNodeProperty);

                                // When a proxy access node is used, metadata is created if none
                                // was passed in, so the V2 field map always reaches the serialized
                                // property.
                                if (ediscMetaData == null)
                                {
                                    ediscMetaData = new ediscoveryMetadata();
                                }

                                //For LDAP Proxy - always add V2 field map.
                                ediscMetaData.sourceToTargetFieldNameMap = GetLDAPV2FieldsMap();
                            }
                        }
                    }

                    // The lookup params depend on whether an access node was chosen above. A blank
                    // result adds no property.
                    var lookupParams = GetLookUpParamsForLDAP(inventoryDatasourceId, isAccessNodeRequired);
                    if (!string.IsNullOrWhiteSpace(lookupParams))
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 10, "lookupparams field is [{0}]", new object[] { lookupParams });

                        var lookupParamsProperty = new DM2ContentIndexingMsg.SEProperty()
                        {
                            propertyName = EdiscoveryHelper.PROPERTY_LOOK_UP_PARAMS,
                            propertyNameSEA = EdiscoveryHelper.PROPERTY_LOOK_UP_PARAMS,
                            propertyValue = lookupParams
                        };
                        seProperties.Add(lookupParamsProperty);
                    }

                    string eDiscMetaDataString = null;
                    if (ediscMetaData != null)
                    {
                        // The metadata is serialized with HttpUtil.JsonSerializeObject, not with
                        // JsonConvert as the other property builders use. The property is still
                        // added with a null value when there is no metadata.
                        eDiscMetaDataString = HttpUtil.JsonSerializeObject(ediscMetaData);
                    }

                    var ediscoveryMetaDataProperty = new DM2ContentIndexingMsg.SEProperty()
                    {
                        propertyName = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                        propertyNameSEA = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY,
                        propertyValue = eDiscMetaDataString
                    };
                    seProperties.Add(ediscoveryMetaDataProperty);

                    
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "Error while GetUMDSProvider.");
                }

            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }
            return seProperties;
        }

        /// <summary>
        /// Returns 0 only when the schema handler reports errorCode 0. A non-zero code, a null
        /// error or an exception all return -1.
        /// </summary>
        public int UpdateSchema(DM2ContentIndexingMsg.ManageSchemaReq fieldSchema)
        {
            string functionName = "EdiscoveryHelper:UpdateSchema";
            int retVal = -1;
            try
            {
                DM2ContentIndexingMsg.Error err = new SchemaConfigHandler().UpdateSchema(UserId, fieldSchema, false);
                if (err != null && err.errorCode == 0)
                {
                    retVal = 0;
                }
                else
                {
                    // err may be null here, hence the ?. on the log argument.
                    LogUtil.getLogger().DebugLvl(functionName, 1, "Error while updating schema datasourceid[{0}], Error[{1}]", new object[] { fieldSchema.datasourceId, err?.errLogMessage });
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Posts the metadata as JSON to the SEA server of the data source. It returns true only
        /// when the reply deserializes, has no errorCode above 0 and carries httpCode 200. Invalid
        /// ids and any exception return false.
        /// </summary>
        public bool updateEdiscoveryMetaDataAtSeaServer(int datasourceId, ediscoveryMetadata ediscMetadata)
        {
            bool status = false;
            try
            {
                // Ids of 0 or below are rejected before any lookup or HTTP call is made.
                if (datasourceId <= 0)
                {
                    LogUtil.getLogger().DebugLvl("EDiscoveryHelper:updateEdiscoveryMetaDataAtSeaServer", 1, $"datasource id {datasourceId} is invalid");
                }
                else
                {
                    DataSourceInfo dsInfo = GetDatasourceInfo(datasourceId);
                    // The server is resolved from the data source's cloud and client ids. For data
                    // source 42 the path ends in "/datasource/42/ediscoveryproperty".
                    string url = SEACommonUtils.getRestBaseURL(SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId).cIServerURL) + $"/datasource/{datasourceId}/ediscoveryproperty";
                    string jsonString = HttpUtil.JsonSerializeObject(ediscMetadata);
                    string errorResp = string.Empty;
                    // The current userSession is sent as the token, and a JSON response is
                    // requested.
                    string resp = HttpUtil.Post(url, jsonString, token:userSession, respContentType: "application/json");

                    // A blank reply is treated like a failed deserialization and is logged as a
                    // null response object.
                    var respObject = string.IsNullOrWhiteSpace(resp) ? null : resp.JsonDeserialize<UpdateEDiscoveryPropertyResponse>();
                    if (respObject == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string error = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                        LogUtil.getLogger().DebugLvl("EDiscoveryHelper:updateEdiscoveryMetaDataAtSeaServer", 1, error ?? "");
                    }
                    else if (respObject?.errorCode > 0 || respObject?.httpCode != (int)System.Net.HttpStatusCode.OK)
                    {
                        string error = respObject?.errLogMessage;
                        LogUtil.getLogger().DebugLvl("EDiscoveryHelper:updateEdiscoveryMetaDataAtSeaServer", 1, error ?? "");
                    }
                    else
                    {
                        status = true;
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("EDiscoveryHelper:updateEdiscoveryMetaDataAtSeaServer", ex);
            }
            return status;

        }
        /// <summary>
        /// Returns an existing client data source of the derived name or creates and configures a
        /// new one. It always returns a non-null object: a blank name or an exception leaves its
        /// fields unset, and a failed create still sets the name and type.
        /// </summary>
        public EdiscoveryDatasource CreateClientDataSource(int inventoryDatasourceId, ApiMsg.InventoryInfo configRequest)
        {
            var functionName = "EdiscoveryHelper:CreateClientDataSource";
            EdiscoveryDatasource datasource = new EdiscoveryDatasource();
            try
            {
                List<DM2ContentIndexingMsg.CVSchemaField> cVSchemaFields = GetClientFields();
                StringBuilder finalString = new StringBuilder();
                // Every field name is followed by a comma, so fields "a" and "b" give "a,b," with
                // a trailing comma.
                cVSchemaFields.ForEach(item => finalString.Append(item.fieldName + ","));

                string dsName = GetNameUsingModifier(DM2ContentIndexingMsg.SEDSType.VSDS, APPCLIENT_DATABASE_DATASOURCE_MODIFIER, configRequest.inventoryName);
                LogUtil.getLogger().DebugLvl(functionName, 4, "Creating client datasource for the inventoryid [{0}], name [{1}]", new object[] { inventoryDatasourceId, dsName });
                if (!string.IsNullOrWhiteSpace(dsName))
                {
                    int errorCode = -1;
                    // An existing data source with the same name and type is reused as found. It
                    // is neither reconfigured nor given new properties.
                    int datasourceId = CheckIfExists(dsName, DM2ContentIndexingMsg.SEDSType.VSDS, ref errorCode);
                    if (datasourceId > 0)
                    {
                        datasource.datasourceId = datasourceId;
                    }
                    else
                    {

                        // The new metadata targets the inventory data source and names the primary
                        // key, the key modifier and the modified key fields. The field list is the
                        // comma-joined text built above.
                        ediscoveryMetadata ediscMetaData = new ediscoveryMetadata
                        {
                            targetDatasourceId = inventoryDatasourceId.ToString(),
                            primaryKey = FIELD_NET_HOSTNAME,
                            fieldList = finalString.ToString(),
                            useDefaults = "appclient",
                            modifyPrimaryKey = true,
                            primaryKeyModifier = FIELD_MACHINE_IDENTIFIER,
                            modifiedPrimaryKey = FIELD_IP_ADDRESS
                        };

                        // errorCode is shared by reference between the existence check and the
                        // create call. The property list includes the commcell connection details
                        // fetched at this point.
                        datasource.datasourceId = CreateDataSource(dsName, DM2ContentIndexingMsg.SEDSType.VSDS, GetClientDatasourceProperties(ediscMetaData), ref errorCode);

                        if (datasource.datasourceId > 0)
                        {
                            // Configuration runs only for a positive id returned by the create
                            // call.
                            ConfigEDiscoveryDatasource(datasource.datasourceId, DM2ContentIndexingMsg.SEDSType.VSDS, false);
                        }
                    }
                    // Name, given name and type are set whether the id was reused, newly created
                    // or not obtained.
                    datasource.dsName = dsName;
                    datasource.givenName = dsName;
                    datasource.type = CvEntitiesMsg.EntityType.INVENTORIES;
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "dsName is empty");
                }

            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
            }
            return datasource;
        }

    }
}
