/*
 * Creates an eDiscovery data source over SharePoint content by building on the cloud-apps base
 * service and overriding its content, backupset, subclient and post-processing steps.
 * UpdateBackupSet decides whether the client runs the V2 indexing mode, picks the client and
 * instance to use, then reuses or creates a per-user backupset. It first checks a cache, then a
 * browse by name, and last copies credentials from the data source's existing backupset into a new
 * one. The fields _isV2, _actualClient and _actualInstance carry that choice into
 * CreateSubClientRequest and GetPropListUpdatePostProcess.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using DM2ContentIndexingMsg;
using DM2Cache = DM2WebLib.DM2Cache.CacheImpl;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    internal class SharePointEdiscoveryDatasourceService : CloudAppsEdiscoveryDatasourceService
    {
        /// <summary>
        /// Set only by UpdateBackupSet; until then it is false, so the subclient and property
        /// overrides behave as non-V2.
        /// </summary>
        private bool _isV2;
        /// <summary>
        /// Raised by GetAccessNode in V2 mode, and a subscriber must fill AccessNodesResp on the
        /// event args it receives; if nothing fills it, no access node is found and creation fails.
        /// </summary>
        public event SharepointV2EventHandler BrowseSPAccessNodes;

        /// <summary>
        /// Client that owns the generated backupset and subclient: the data source entity itself,
        /// or in V2 mode the chosen access node.
        /// </summary>
        private int _actualClient;
        /// <summary>
        /// Instance paired with _actualClient; forced to 0 in V2 mode.
        /// </summary>
        private int _actualInstance;

        /// <summary>
        /// Fixes the application id, entity type and the one-item application type list; the rest
        /// of the request handling comes from the base class.
        /// </summary>
        public SharePointEdiscoveryDatasourceService(DM2ContentIndexingMsg.EDiscoveryAddDatasourceReq req,
            CvEntitiesMsg.UserEntity currentUser, int localeId, int index) : base(req, currentUser, localeId, index)
        {
            applicationId = 78;
            entityType = CvEntitiesMsg.EntityType.SharepointDataSource;
            appTypeIdList = new List<int>() { applicationId };
        }

        /// <summary>
        /// Nothing to configure for SharePoint, so the step always reports success.
        /// </summary>
        protected override bool ConfigureDatasource()
        {
            return true;
        }

        /// <summary>
        /// Parses rawContent as a JSON array and turns each element into one SharePoint subclient
        /// content entry, replacing any earlier cAppContentList.
        /// </summary>
        protected override void GetSubClientContent(string rawContent)
        {
            // JArray.Parse throws on text that is not a JSON array, so only an empty array reaches
            // the 15103 branch below.
            List<JToken> lstJsonDocs = JArray.Parse(rawContent).ToList();
            if (lstJsonDocs == null || lstJsonDocs.Count == 0)
            {
                throw new EDiscoveryCreationException(15103,
                    "Invalid content provided");
            }
            else
            {
                cAppContentList = new List<AppMsg.SubClientContents>();

                // The same temp instance is handed to ReadJson for every element of the array.
                EVGuiMsg.SharePointItem temp = new EVGuiMsg.SharePointItem();
                lstJsonDocs.ForEach(jsonDoc =>
                {
                    logger.DebugLvl("SharePointEdiscoveryDatasourceService:CreateSubClientRequest", 10,
                    $"Adding this content: [{jsonDoc}]");

                    cAppContentList.Add(new AppMsg.SubClientContents
                    {
                        sharepointContents = new AppMsg.SharePointContents
                        {
                            contentType = AppMsg.SharePointContentType.cvSharePointContentType_Sharepoint,
                            ContentPath = BuildContentPath(XmlManagedMsg.JsonDecoder.ReadJson(jsonDoc.ToString(), temp) as EVGuiMsg.SharePointItem)
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Serialises the item to XML and then HTML-encodes that text, so its angle brackets and
        /// ampersands are stored as entities inside ContentPath.
        /// </summary>
        private string BuildContentPath(EVGuiMsg.SharePointItem contentItem)
        {
            string encodedString = DM2WebLib.XMLHelper.encode(contentItem);
            string output = HttpUtility.HtmlEncode(encodedString);
            logger.DebugLvl("EDiscoveryDatasourceService:BuildContentPath", 10,
                    $"Encoded sharepoint content: [{output}]");

            return output;
        }

        protected override string RemoveEscapeCharacters(string xmlReq)
        {
            // Collapses only the "&amp;" sequence; for example "a&amp;lt;b" becomes "a&lt;b",
            // other entities stay as they are, and null input returns null.
            return xmlReq?.Replace("&amp;", "&");
        }

        /// <summary>
        /// Builds a new SharePoint browse service on each call and forwards its DoBrowse events to
        /// OnDoBrowseEvent.
        /// </summary>
        protected override IEDiscoveryBrowseService GetBrowseAgent()
        {
            EDiscoverySharepointBrowseService browseAgent = new EDiscoverySharepointBrowseService(currentLoggedInUser, LocaleId);
            browseAgent.DoBrowse += delegate (object sender, BrowseCloudAppsEventArgs args)
            {
                OnDoBrowseEvent(sender, args);
            };
            return browseAgent;
        }

        /// <summary>
        /// Sets backupSetId to a backupset named for this project, user and client, throwing 15107
        /// when none can be found or created. The V2 flag and _actualClient must be settled before
        /// the cache check, because the browse and the name both use them.
        /// </summary>
        protected override void UpdateBackupSet()
        {
            string functionName = "SharePointEdiscoveryDatasourceService:UpdateBackupSet";

            _actualClient = DatasourceEntityId;
            _actualInstance = instanceId;

            // The cache key includes the data source, so a cached set is reused only for the same
            // project, user and data source until it expires.
            string bkpKey = $"UserSharepointBKS_{ProjectId}_{currentLoggedInUser.userId}_{DatasourceEntityId}";

            // V2 is on only when the client property parses as an integer above zero; for example
            // "1" gives true, while "0", an empty value or non-numeric text gives false.
            _isV2 = new DM2WebDB.dmClient().getClientPropertyValue(DatasourceEntityId, "IndexingV2_Sharepoint") is var clientProperty
                && !string.IsNullOrEmpty(clientProperty) && int.TryParse(clientProperty, out var value) && value > 0;

            if (_isV2)
            {
                // In V2 mode the backupset and subclient live on an access node, not on the data
                // source client.
                _actualClient = GetAccessNode();
                _actualInstance = 0;
            }

            // For example, client 5, instance 0 and project 7 give
            // "GApps_AutoGenerated_5_28_0_P7_" followed by the cleaned user name.
            string name = "GApps_AutoGenerated_" 
                + $"{_actualClient}_"
                + "28_" 
                + $"{_actualInstance}_"
                + $"P{ProjectId}_" 
                + $"{EDiscoveryUtilities.RemoveSpecialCharacter(currentLoggedInUser.userName)}";

            if (_isV2)
            {
                // V2 names also end with the data source id; without it, data sources served by
                // one access node would share a backupset name.
                name = $"{name}_{DatasourceEntityId}";
            }

            logger.DebugLvl(functionName, 0,
                $"Browse client to find user's backupset. BackupSet name: [{name}]");

            // A positive id from the cache or the browse wins; otherwise a new backupset is
            // created.
            var bksId = CheckBackupSetCache();

            backupSetId = bksId > 0 
                ? bksId
                : GenerateBackupSetWithClient();

            if (backupSetId <= 0)
            {
                throw new EDiscoveryCreationException(15107,
                    "Unable to create a new backupset for current user");
            }

            #region local function - check cache
            // Looks up bkpKey in the cache; on a miss, browses the backupsets of _actualClient and
            // takes the one whose name matches exactly, or 0.
            int CheckBackupSetCache()
            {
                int value = 0;
                var cachedValue = DM2Cache.Get(bkpKey);
                if (cachedValue != null)
                {
                    logger.DebugLvl(functionName, 10,
                        $"Get values from cache. UserId: [{currentLoggedInUser.userId}]");
                    value = (int)cachedValue;
                }
                else
                {
                    logger.DebugLvl(functionName, 10,
                        $"Get values from browse. UserId: [{currentLoggedInUser.userId}]");

                    var browseAgent = new EDiscoverySharepointBrowseService(currentLoggedInUser, LocaleId, false);
                    var browseReq = new DM2ContentIndexingMsg.EDiscoveryBrowseReq
                    {
                        browseItem = new DM2ContentIndexingMsg.EDiscoveryBrowseDetailInput
                        {
                            clientID = _actualClient
                        },
                        browseType = DM2ContentIndexingMsg.EDiscoveryBrowseType.cvEDiscoveryBrowseType_BackupSet,
                        datasourceType = DM2ContentIndexingMsg.SEDSType.cvSEDSTypeOffice365
                    };
                    var browseAgentResp = browseAgent.Browse(browseReq);
                    var backupSetList = browseAgentResp?.itemDetail?.appsSet?.backupSets;

                    // A missing response, list or match all end up as 0, and the backupset is then
                    // created.
                    value = backupSetList?.Find(b => b?.backupsetName == name)?.backupsetId ?? 0;

                    logger.DebugLvl(functionName, 0,
                        $"BackupSet Id found: [{value}]");

                    //cache value
                    if (value > 0)
                    {
                        logger.DebugLvl(functionName, 10,
                            $"Add value to cache. UserId: [{currentLoggedInUser.userId}]");

                        DM2Cache.AddWithExpiry(bkpKey, value, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.BackupSet, 0, 20 * 60);
                    }
                }

                return value;
            }
            #endregion

            #region local function - generate backupset
            // Reads the properties of the data source's existing backupset, fills in decrypted
            // credentials, and creates a copy under the generated name on _actualClient.
            int GenerateBackupSetWithClient()
            {
                int bksId = 0;

                //Get original backupset
                var getBksReq = XmlManagedMsg.XMLEncoder.encode(
                            new AppMsg.GetBackupsetPropertiesRequest
                            {
                                filterOptions = new AppMsg.ListOptions
                                {
                                    propertyLevel = AppMsg.ListPropertyLevels.cvListPropertyLevel_BkpSetProps
                                },
                                association = new AppMsg.Associations
                                {
                                    entity = new List<CvEntitiesMsg.GenericEntity>()
                                                {
                                                    new CvEntitiesMsg.GenericEntity
                                                    {
                                                        // backupSetId still holds its value from before
                                                        // UpdateBackupSet assigns this function's result;
                                                        // that backupset is the source whose properties are
                                                        // copied.
                                                        backupsetId = backupSetId,
                                                        _type_ = CvEntitiesMsg.EntityType.BackupSet
                                                    }
                                                }
                                }
                            });
                logger.DebugLvl(functionName, 10,
                    $"Get backupSet request: [{getBksReq}]");

                string errorMessage = string.Empty;
                // HandleXMLReq takes the request by ref, and getBksReq holds the response text
                // after the call, which is decoded below.
                int errorCode = DM2WebDB.CommServ.XMLHandler.HandleXMLReq((uint)currentLoggedInUser.userId, (uint)LocaleId,
                        512187954u, ref getBksReq, ref errorMessage);

                logger.DebugLvl(functionName, 10,
                    $"Get backupSet response: [{getBksReq}]");

                var getBksResp = new AppMsg.GetBackupsetPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(getBksReq, getBksResp);
                // Continues only when the first properties entry has a positive id and the
                // credential source for the mode is present: a user name for non-V2, at least one
                // service account for V2.
                if (getBksResp == null 
                    || !(getBksResp.backupsetProperties?.Count > 0)
                    || !(getBksResp.backupsetProperties[0]?.backupSetEntity?.backupsetId > 0)
                    || (!_isV2 && string.IsNullOrEmpty(getBksResp.backupsetProperties[0].sharepointBackupSet
                                ?.spOffice365BackupSetProp?.office365Credentials?.userName))
                    || (_isV2 && !(getBksResp.backupsetProperties[0].sharepointBackupSet
                                ?.spOffice365BackupSetProp?.serviceAccounts?.accounts?.Count > 0)))
                {
                    throw new EDiscoveryCreationException(15109,
                        $"Unable to get original backupset details. errorCode: [{errorCode}], errorMsg: [{errorMessage}]");
                }
                var backupSet = getBksResp.backupsetProperties[0];

                #region get password (only v1)
                // Non-V2 reads the password and the Azure key from the stored credentials; both
                // must decrypt to non-empty strings.
                if (!_isV2)
                {
                    DM2WebDB.dmClient pelvevelClient = new DM2WebDB.dmClient();
                    var bksProps = pelvevelClient.GetOffice365Credential(backupSetId);

                    var bksPassword = bksProps.ContainsKey("SP Office365 Password") ? DecryptInputString(bksProps["SP Office365 Password"]) : string.Empty;
                    var azurePassword = bksProps.ContainsKey("SP Office365 Azure Account Key") ? DecryptInputString(bksProps["SP Office365 Azure Account Key"]) : string.Empty;
                    if (string.IsNullOrEmpty(bksPassword) || string.IsNullOrEmpty(azurePassword))
                    {
                        throw new EDiscoveryCreationException(15109,
                            $"Unable to get original backupset details");
                    }
                    // The decrypted strings are stored back as UTF-8 bytes in the copied
                    // properties that go into the create request.
                    backupSet.sharepointBackupSet.spOffice365BackupSetProp.azureAccountKey = Encoding.UTF8.GetBytes(azurePassword);

                    //Get password
                    backupSet.sharepointBackupSet.spOffice365BackupSetProp.office365Credentials.password = Encoding.UTF8.GetBytes(bksPassword);
                }
                #endregion

                #region Get New password (Use username/pswd method) - only available (v2)
                else
                {
                    // V2 takes credentials from the stored service account XML, not from the
                    // properties returned above.
                    if (!(backupSet.sharepointBackupSet?.spOffice365BackupSetProp?.serviceAccounts?.accounts?.Count > 0))
                    {
                        throw new EDiscoveryCreationException(15109,
                            "There are no accounts associated with this source");
                    }

                    string serviceAccountsXml = new DM2WebDB.dmClient().GetSharepointServiceAccount(backupSetId);
                    if (string.IsNullOrEmpty(serviceAccountsXml))
                    {
                        throw new EDiscoveryCreationException(15109,
                            "Unable to get account details");
                    }

                    var serviceAccounts = new AppMsg.SharepointServiceAccounts();
                    DM2WebLib.XMLHelper.ReadXml(serviceAccountsXml, serviceAccounts);

                    // Only the first SP365 account is used, and it replaces the user name and
                    // password only when its user name is non-empty.
                    var serviceAccount = serviceAccounts.accounts.Find(acc => acc.serviceType == AppMsg.ServiceType.cvServiceType_SP365);
                    if (!string.IsNullOrEmpty(serviceAccount?.userAccount?.userName))
                    {
                        backupSet.sharepointBackupSet.spOffice365BackupSetProp.office365Credentials.userName = serviceAccount.userAccount.userName;
                        // The stored password bytes are read as UTF-8 text, decrypted, and encoded
                        // back to UTF-8 bytes.
                        backupSet.sharepointBackupSet.spOffice365BackupSetProp.office365Credentials.password =
                            Encoding.UTF8.GetBytes(DecryptInputString(Encoding.UTF8.GetString(serviceAccount.userAccount.password)));
                    }

                    // The first SP365Azure account likewise sets the Azure user and key only when
                    // it has a user name.
                    var azureAccount = serviceAccounts.accounts.Find(acc => acc.serviceType == AppMsg.ServiceType.cvServiceType_SP365Azure);
                    if (!string.IsNullOrEmpty(azureAccount?.userAccount?.userName))
                    {
                        backupSet.sharepointBackupSet.spOffice365BackupSetProp.azureUserAccount = azureAccount.userAccount.userName;
                        backupSet.sharepointBackupSet.spOffice365BackupSetProp.azureAccountKey =
                            Encoding.UTF8.GetBytes(DecryptInputString(Encoding.UTF8.GetString(azureAccount.userAccount.password)));
                    }

                    // With modern authentication the Azure app list is copied from the data
                    // source's properties; a null result leaves the list null.
                    if (backupSet.sharepointBackupSet.spOffice365BackupSetProp.isModernAuthEnabled)
                    {
                        var dmClient = new DM2WebDB.dmClient();
                        var tmpBks = dmClient.GetSharepointAzureProperties(DatasourceEntityId);
                        backupSet.sharepointBackupSet.spOffice365BackupSetProp.azureAppList = tmpBks?.azureAppList;
                    }
                }
                #endregion

                // Logs user names and the tenant URL but not passwords or keys.
                logger.DebugLvl(functionName, 10,
                    $"Create backup set from this account: [{backupSet.sharepointBackupSet.spOffice365BackupSetProp.azureUserAccount}]" +
                    $"Username: [{backupSet.sharepointBackupSet.spOffice365BackupSetProp.office365Credentials.userName}]" +
                    $"Url: [{backupSet.sharepointBackupSet.spOffice365BackupSetProp.tenantUrlItem}]");

                //Genenerate backupSet
                var createBksReq = DM2WebLib.XMLHelper.encode(new AppMsg.CreateBackupSetRequest
                {
                    backupSetInfo = new AppMsg.BackupSetInfo
                    {
                        backupSetEntity = new CvEntitiesMsg.BackupSetEntity
                        {
                            _type_ = CvEntitiesMsg.EntityType.BackupSet,
                            clientId = _actualClient,
                            applicationId = backupSet.backupSetEntity.applicationId,
                            backupsetName = name
                        },
                        sharepointBackupSet = new AppMsg.SharepointBackupSetProps
                        {
                            sharepointBackupSetType = AppMsg.SharepointBackupSetType.cvSharepointBackupSetType_SharepointOnline,
                            spOffice365BackupSetProp = backupSet.sharepointBackupSet.spOffice365BackupSetProp
                        },
                        commonBackupSet = new AppMsg.CommonBackupSetProps
                        {
                            isDefaultBackupSet = false,
                            isArchivingEnabled = false
                        }
                    }
                });

                // The create request is sent through the base class event handler, and its XML
                // reply is decoded into a generic response.
                var createBksResp = OnCreateBackupSetEvent(createBksReq);
                logger.DebugLvl(functionName, 10,
                    $"Create backupSet response: [{createBksResp}]");

                var schemaResp = new AppMsg.GenericResponse();
                DM2WebLib.XMLHelper.ReadXml(createBksResp, schemaResp);

                // Any missing response or non-positive id is a failure; the server's errorString
                // is used when a response entry exists, otherwise a generic message.
                if (schemaResp == null || !(schemaResp.response?.Count > 0) || !(schemaResp.response[0].entity?.backupsetId > 0))
                {
                    string msg = schemaResp == null || !(schemaResp.response?.Count > 0) ? "Create Backupset request processing failed" : schemaResp.response[0].errorString;
                    throw new EDiscoveryCreationException(15107,
                        msg);
                }
                bksId = schemaResp.response[0].entity.backupsetId;

                logger.DebugLvl(functionName, 10,
                    $"Generated backupSet Id: [{bksId}]. Adding to cache");
                // The new id is cached under the same key and expiry as a browsed one, so the next
                // call within that time skips the browse.
                DM2Cache.AddWithExpiry(bkpKey, bksId, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.BackupSet, 0, 20 * 60);
                return bksId;
            }
            #endregion

            #region local function - access node
            // Raises BrowseSPAccessNodes synchronously and takes the first member server that has
            // a positive client id, throwing 15109 when there is none.
            int GetAccessNode()
            {
                int nodeId = 0;

                var eventArgs = new SharepointV2EventArgs() 
                {
                    Type = SharepointBrowseEventType.AccessNodes
                };

                BrowseSPAccessNodes?.Invoke(this, eventArgs);

                // With no handler, or a handler that sets no response, the chain yields null and
                // the else branch throws.
                var accs = eventArgs?.AccessNodesResp?.spMemberServers?.memberServers?.Find(c => c.client?.clientId > 0);
                if (accs != null)
                {
                    nodeId = accs.client.clientId;
                }
                else
                {
                    throw new EDiscoveryCreationException(15109,
                        "Found no access nodes");
                }

                return nodeId;
            }
            #endregion
        }

        /// <summary>
        /// In V2 mode, moves the subclient built by the base class onto the access node and
        /// instance 0 chosen in UpdateBackupSet.
        /// </summary>
        protected override AppMsg.CreateSubClientRequest CreateSubClientRequest(string content)
        {
            AppMsg.CreateSubClientRequest outputReq = base.CreateSubClientRequest(content);
            if (_isV2)
            {
                outputReq.subClientProperties.subClientEntity.clientId = _actualClient;
                outputReq.subClientProperties.subClientEntity.instanceId = _actualInstance;
            }
            return outputReq;
        }

        /// <summary>
        /// Always reports the subclient id; V2 also reports the access node id as pseudoclientid.
        /// </summary>
        protected override List<DM2ContentIndexingMsg.SEProperty> GetPropListUpdatePostProcess()
        {
            var sePropertyLst = new List<DM2ContentIndexingMsg.SEProperty>()
                                        {
                                            new DM2ContentIndexingMsg.SEProperty
                                            {
                                                propertyName = "subclientid",
                                                propertyNameSEA = "subclientid",
                                                propertyValue = subClientId.ToString()
                                            }
                                        };
            if (_isV2)
            {
                sePropertyLst.Add(new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = "pseudoclientid",
                    propertyNameSEA = "pseudoclientid",
                    propertyValue = _actualClient.ToString()
                });
            }
            return sePropertyLst;
        }

        /// <summary>
        /// Wraps the library decryption call, passing the input length by ref; the input must be
        /// non-null, because its Length is read first.
        /// </summary>
        internal static string DecryptInputString(string encryptedValue)
        {
            int len = encryptedValue.Length;
            return DM2WebLib.dmConf.DecryptInputString(encryptedValue, ref len);
        }
    }
}
