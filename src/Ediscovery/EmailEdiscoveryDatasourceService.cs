/*
 * Creates an eDiscovery datasource over backed-up email mailboxes by overriding the steps of
 * EDiscoveryDatasourceService. PrepareBackedupSubclientIdList reads the requested subclient ids
 * and an optional JSON mailbox list, checks browse permission, and looks up an indexing datasource
 * already linked to the first subclient. If that datasource exists, the requested mailboxes are
 * merged into its stored list and written back. Otherwise the list becomes a property of the new
 * datasource. The later steps read associatedSubClientIdList and userMailBoxInfos to submit the
 * content indexing job and to link each subclient in PostProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;
using DM2WebDB;
using Newtonsoft.Json.Linq;
using DM2WebLib;
using DM2WebDB.sea;
using IdaMsg;
using TMMsgMsg;
using XmlManagedMsg;
using CvEntitiesMsg;
using ListPropertyLevels = AppMsg.ListPropertyLevels;

namespace com.pelvevel.biz.Ediscovery
{
    class EmailEdiscoveryDatasourceService: EDiscoveryDatasourceService
    {
        /// <summary>
        /// Mailbox list from the request's "additionalinfo" JSON, or null if the request has none.
        /// After a merge it holds the union with the existing datasource's list, and it is handed
        /// to the crawl job manager.
        /// </summary>
        private List<UserMailBoxInfo> userMailBoxInfos;
        /// <summary>
        /// Set only in ProcessExistingDatasource. When it is non-null and createdDatasource has a
        /// positive id, the mailbox list is written to this stored datasource instead of being
        /// added as a new property.
        /// </summary>
        private SEDataSource existingDatasource;
        public EmailEdiscoveryDatasourceService(EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index)
            : base(req, currentUser, localeId, index)
        {
            entityType = CvEntitiesMsg.EntityType.ET_EDISCOVER;
            // GetSubClientBackupInfo uses these application types to filter the backup info of the
            // requested subclients.
            appTypeIdList = new List<int> { 137, 54 };
            // With this crawl type, the live-crawl flag that ConfigureDatasource passes evaluates
            // to false.
            crawlType = DCubeCrawlType.CONTENT_EXTRACTION;
        }

        protected override void BuildDatasourceProperties()
        {
            eHelper.datasourceName = actualDatasourceName;
            eHelper.datasourceType = dsType;
            eHelper.GetPlanDetail += (s, a) => OnGetPlanDetail(s, a);
            // Replaces currentDatasourceProperties with a new list, so anything appended before
            // this call would be lost. PrepareBackedupSubclientIdList appends to the list that is
            // built here.
            currentDatasourceProperties = eHelper.GetEmailValidProperties(InventoryDsId, RequestedDatasource, ISCloudId);
            // Passed by ref so the helper can add the content analyzer URL to the list, or swap
            // the list itself.
            eHelper.AddCAUrlInProperties(ContentAnalyzerCloudId, ref currentDatasourceProperties);
            StoreCrawlTypeProperties();
        }

        protected override void PrepareBackedupSubclientIdList()
        {
            string function = "PrepareBackedupSubclientIdList";
            // The "additionalinfo" property is optional. Entries with empty values are ignored, so
            // userMailBoxInfos stays unchanged when there is no usable value.
            var prop = RequestedDatasource.properties?.Find(t => t.propertyName == "additionalinfo" && !string.IsNullOrEmpty(t.propertyValue));
            if (prop != null)
            {
                userMailBoxInfos = GetUserInfoList(prop.propertyValue);
            }
            {
                List<int> eidList = null;
                var prop2 = RequestedDatasource.properties.Find(x => x.propertyName == "backedupsubclientids" &&
                !string.IsNullOrEmpty(x.propertyValue));
                if (prop2 == null)
                {
                    throw new EDiscoveryCreationException(1001, "No backed up subclient info is provided");
                }
                // Tokens that do not parse become 0 and are then dropped with the non-positive
                // ones. For example, "12,abc,,0,7" splits to 12, abc, 0, 7, parses to 12, 0, 0, 7
                // and keeps [12, 7].
                eidList = prop2.propertyValue.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries).Select(t =>
                {
                    int.TryParse(t, out int y);
                    return y;
                }).Where(c => c > 0).ToList();
                // The list is never null at this point, so this check only catches input where no
                // token survives, such as "abc,0".
                if (eidList?.Count <= 0) //get the associated entity id list
                {
                    throw new EDiscoveryCreationException(1001, $"Invalid backed up subclient info received: List of subclientIds: [{prop2.propertyValue}]");
                }
                logger.DebugLvl(function, 10, $"SubclientId list: [{prop2.propertyValue}] ", new String[] { });
                // The property is stored with its raw string, including any tokens that were
                // dropped during parsing.
                currentDatasourceProperties.Add(prop2);
                {   // check  browse permission in case system is not doing any browse of backed up resource
                    // The same three permissions are checked first on the datasource's client
                    // entity, then on each subclient.
                    var permissionIds = new List<int> {
                    (int)DM2Permission.Application_BrowseBackedupResource_Client,
                    (int)DM2Permission.Client_BrowseBackedupResource_Subclient,
                    (int)DM2Permission.Client_BrowseBackedupResource_Subclient_Admin };
                    bool checkPermission = new DM2WebDB.dmSecurity().CheckPermissionOnEntity(currentLoggedInUser.userId, permissionIds, CvEntitiesMsg.EntityType.ET_CLIENT, DatasourceEntityId);
                    if (!checkPermission) // if it has no browse permission at the client level.
                    {
                        // This line is only reached after the client check failed, so it always
                        // logs "has no".
                        logger.DebugLvl(function, 10, $"User [{currentLoggedInUser.userId} " + (checkPermission ? "has" : "has no") + "]" +
                            "  permission to browse the backed up resource at client level.", new string[] { });
                        var subclientSecurity = new DM2WebDB.dmSecurity();
                        // Permission at subclient level counts only if every requested subclient
                        // passes. All stops at the first one that fails.
                        checkPermission = eidList.All(eid => subclientSecurity.CheckPermissionOnEntity(currentLoggedInUser.userId, permissionIds,
                        CvEntitiesMsg.EntityType.ET_SUBCLIENT, eid));
                    }
                    logger.DebugLvl(function, 10, $"User [{currentLoggedInUser.userId} {(checkPermission ? "has" : "has no")}] " + " permission to browse the backed up resource", new string[] { });
                    if (!checkPermission)
                    {
                        throw new EDiscoveryCreationException(XmlEdiscoveryMsg.ResponseCode.INSUFFICIENT_PERMISSIONS_EDISCVOERY_JOB, "Current user does not have permission to browse backed up data");
                    }

                }
                // Only the first parsed id is checked for a linked indexing datasource. For [12,
                // 7], only subclient 12 is looked up.
                var indexingClientId = new DM2WebDB.dmClient().GetSubclientPropertyValue(eidList[0], "Indexing datasource id");
                // Empty, non-numeric or non-positive values skip the lookup, and the request
                // continues as a new datasource.
                if (!string.IsNullOrEmpty(indexingClientId) && int.TryParse(indexingClientId,
                    out int indexClientId) && indexClientId > 0)
                {
                    logger.DebugLvl(function, 10, $"Found this associated datasource: [{indexClientId}] for this subclient: " +
                        $"[{eidList[0]}] ", new string[] { });
                    GetExistingDatasourceDetails(indexClientId);
                }

                // The associated ids come from the backup info returned for the listed application
                // types, not straight from eidList. They can therefore be fewer than requested.
                var subclientInfoList = new dmArchGroup().GetSubClientBackupInfo(eidList, appTypeIdList);
                // The negated null-conditional check covers both a null result and an empty list.
                if (!(subclientInfoList?.Count > 0))
                {
                    throw new EDiscoveryCreationException(1001, $"Cannot get valid backed up content from this subclientIds list: [{prop2.propertyValue}]");
                }
                associatedSubClientIdList = subclientInfoList.Select(t => t.subclientId).ToList();
            }

            if (isDatasourceAlready)   //start reconfiguring and crawling
            {
                // If there is no created id or no captured existing datasource, control falls
                // through to the new-datasource path below. The mailbox list is then added to
                // currentDatasourceProperties.
                if (createdDatasource?.datasourceId > 0 && existingDatasource != null)
                {
                    var existingProp = existingDatasource.properties?.Find(t => t.propertyName == "additionalinfo" && !string.IsNullOrEmpty(t.propertyValue));
                    // Existing mailboxes are keyed by SMTP address; for duplicate addresses in the
                    // stored property the first entry is kept.
                    var mailBoxInfos = existingProp?.propertyValue == null ? null : GetUserInfoList(existingProp.propertyValue)?.GroupBy(t => t.smtpAdrress).ToDictionary(g => g.Key, g => g.First());
                    // A missing or empty stored property gives an empty map, so only the requested
                    // mailboxes are kept.
                    mailBoxInfos = mailBoxInfos ?? new Dictionary<string, UserMailBoxInfo>();
                    userMailBoxInfos?.ForEach(u =>
                    {
                        // Stored entries win on matching addresses. For example, stored {a, b} and
                        // requested {b, c} give {a, stored b, c}.
                        if (!mailBoxInfos.ContainsKey(u.smtpAdrress))
                        {
                            mailBoxInfos.Add(u.smtpAdrress, u);
                        }
                    });
                    if (mailBoxInfos.Count > 0)
                    {
                        // Replaces the field with the merged list, so the crawl job launched later
                        // sees every mailbox, not only the requested ones.
                        userMailBoxInfos = mailBoxInfos.Select(t => t.Value).ToList();
                        // Each entry is encoded and parsed back into a JToken, so the entries
                        // serialize as a JSON array of objects rather than an array of strings.
                        var jarr = userMailBoxInfos.Select(t => JToken.Parse(JsonEncoder.encode(t, false, true))).ToList();
                        var newValue = Newtonsoft.Json.JsonConvert.SerializeObject(jarr);
                        logger.DebugLvl(function, 10, "Updated mailbox list: [" + newValue + "]", new string[] { });
                        // The merged list is written straight onto the existing datasource,
                        // because no new datasource properties are created on this path.
                        dsHandler.UpdateDSExternalProperty(currentLoggedInUser.userId, existingDatasource.datasourceId, new List<SEProperty> { new SEProperty { propertyName = "additionalinfo", propertyNameSEA = "additionalinfo", propertyValue = newValue } });
                    }
                    // Returns so the new-datasource property step below is skipped for a reused
                    // datasource.
                    return;
                }
            }
            // if indexing datasourceId not found and this is a new datasource.
            if (userMailBoxInfos?.Count > 0)
            {
                // Same encoding as the merge branch, but here the list is added to the properties
                // of the datasource being created.
                var jarr = userMailBoxInfos.Select(t => JToken.Parse(JsonEncoder.encode(t, false, true))).ToList();
                var newValue = Newtonsoft.Json.JsonConvert.SerializeObject(jarr);
                logger.DebugLvl(function, 10, "Updated mailbox list: [" + newValue + "]", new string[] { });
                currentDatasourceProperties.Add(new SEProperty { propertyName = "additionalinfo", propertyNameSEA = "additionalinfo", propertyValue = newValue });
            }
        }

        protected override bool ConfigureDatasource()
        {
            // The datasource type passed here is always EXCHANGE, whatever dsType holds.
            return eHelper.ConfigEDiscoveryDatasource(createdDatasource.datasourceId, SEDSType.EXCHANGE, crawlType == DCubeCrawlType.LIVE_CRAWL);
        }

        protected override void CreateDatasourceHandlers()
        {
            // Handlers are created with the single name/value pair ItemState=1.
            eHelper.CreateFSHandlers(createdDatasource.datasourceId, createdDatasource.dsName, new List<global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair>
                { new global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair {key="ItemState", value="1" } });
        }

        protected override IEDiscoveryBrowseService GetBrowseAgent()
        {
            return new EDiscoveryEmailBrowseService(currentLoggedInUser, LocaleId);
        }

        protected override void LaunchLiveCrawl()
        {
            // Email datasources are only filled through the content indexing job, so a live crawl
            // always fails.
            throw new EDiscoveryCreationException(1001, "Email datasource service does not support live data collection");
        }

        protected override void LauchContentIndexingJob()
        {
            string function = "ExchangeEdiscoveryDatasourceService:LauchContentIndexingJob";
            // Only the first associated subclient is passed, together with the mailbox list, which
            // may be the merged list or null.
            CreateTaskResp resp = new EmailDatasourceCrawlJobManager(currentLoggedInUser.userId,
                createdDatasource.datasourceId, associatedSubClientIdList[0], LocaleId, userMailBoxInfos).LauchJob();
            // Logs an empty job id when the response is null or carries no job ids.
            logger.DebugLvl(function, 5, $"CI Job Submit JobId: [{(resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty)}]");
        }

        protected override void ImportContentIndexedContent()
        {
            CreateTaskResp resp = new ImportIndexExchangeJobManager(currentLoggedInUser.userId,
                createdDatasource.datasourceId, LocaleId).LauchJob();
            logger.DebugLvl("EmailEdiscoveryDatasourceService:ImportContentIndexedContent", 5,
                $"Crawl Job Submit JobId: [{(resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty)}]");
        }

        protected override string ProcessExistingDatasource(int ownerId, SEDataSource ds)
        {
            // Records the datasource so PrepareBackedupSubclientIdList can merge mailboxes into
            // its stored "additionalinfo" property.
            existingDatasource = ds;
            return base.ProcessExistingDatasource(ownerId, ds);
        }
        /// <summary>
        /// Fills in user, auto-discovery flag and mailbox type on the entries in userMailBoxInfos,
        /// using the email policy associations of the first associated subclient. It does nothing
        /// when the list is null.
        /// </summary>
        protected virtual void PrepareUserMailBoxInfo()
        {
            string function = "PrepareUserMailBoxInfo";
            if (userMailBoxInfos != null)
            {
                GetEmailPolicyAssociationReq req = new GetEmailPolicyAssociationReq
                {
                    processinginstructioninfo = new ProcessingInstructionInfo
                    {
                        user = currentLoggedInUser,
                        locale = new LocaleEntity { localeId = LocaleId }
                    },
                    emailAssociation = new EmailPolicyAssociation { subclientEntity = new SubClientEntity { subclientId = associatedSubClientIdList[0] } },
                    level = ListPropertyLevels.MAX
                };
                string resp = new dbEdiscovery().GetEmailPolicyAssociation(req);
                logger.DebugLvl(function, 10, "Exchange browse response: [" + resp + "]", new string[] { });
                GetEmailAssociationsResp browseResp = new GetEmailAssociationsResp();
                // An empty database response throws before any parsing is attempted.
                if (string.IsNullOrEmpty(resp))
                {
                    throw new EDiscoveryCreationException(1001, $"No usermailbox information from database for this subclient Id [{associatedSubClientIdList[0]}]");
                }
                // The XML is read into the browseResp instance created above, so the null test
                // below can only catch missing or empty associations.
                XMLHelper.ReadXml(resp, browseResp);
                if (browseResp == null || browseResp.associations == null || browseResp.associations.Count == 0)
                {
                    throw new EDiscoveryCreationException(1001, $"Error parsing usermailbox response. subclient Id: [{associatedSubClientIdList[0]}]");
                }
                // Keyed by SMTP address. Duplicate addresses in userMailBoxInfos make ToDictionary
                // throw ArgumentException.
                Dictionary<string, UserMailBoxInfo> tempDic = userMailBoxInfos.ToDictionary(t => t.smtpAdrress, t => t);
                browseResp.associations.ForEach(t =>
                {
                    // Associations for addresses that are not in the list are ignored.
                    if (t.userMailBoxInfo != null && tempDic.ContainsKey(t.userMailBoxInfo.smtpAdrress))
                    {
                        // The dictionary holds the same objects as userMailBoxInfos, so these
                        // assignments update the list in place.
                        var umbi = tempDic[t.userMailBoxInfo.smtpAdrress];
                        umbi.user = t.userMailBoxInfo.user;
                        umbi.isAutoDiscoveredUser = t.userMailBoxInfo.isAutoDiscoveredUser;
                        umbi.mailBoxType = t.userMailBoxInfo.mailBoxType;
                    }
                });
            }
        }

        /// <summary>
        /// Parses a JSON array and decodes each element into a new UserMailBoxInfo, in array order.
        /// Input that is not a JSON array makes JArray.Parse throw.
        /// </summary>
        protected virtual List<UserMailBoxInfo> GetUserInfoList(string jsonValue)
        {
            string function = "GetUserInfoList";
            logger.DebugLvl(function, 10, "Usermailbox property: " + jsonValue, new string[] { });
            var list = Newtonsoft.Json.Linq.JArray.Parse(jsonValue).ToList();
            List <UserMailBoxInfo> userMailBox = new List<UserMailBoxInfo>();
            list.ForEach(c =>
            {
                logger.DebugLvl(function, 10, $"Adding this mailbox: [{c}]", new string[] { });
                UserMailBoxInfo info = new UserMailBoxInfo();
                userMailBox.Add(JsonDecoder.ReadJson(c.ToString(), info) as UserMailBoxInfo);                
            });
            return userMailBox;
        }

        protected override void PostProcess()
        {
            // Subclients are linked only to newly created datasources. A reused datasource is left
            // as it is.
            if (!isDatasourceAlready)
            {
                dmArchiving archAgent = new dmArchiving();
                associatedSubClientIdList?.ForEach(t =>
                {
                    // Each associated subclient is set in turn. The first failure throws, and the
                    // subclients already set before it keep their setting.
                    if (!archAgent.SetPsedoClientProperties(DatasourceEntityId, createdDatasource.datasourceId, createdDatasource.givenName, t,
                        (int)XmlMessages.ClientProperties.PSEUDOCLIENTTYPE_DATACUBE))
                    {
                        logger.DebugLvl("EmailEdiscoveryDatasourceService:PostProcess", 1, "Failed to associate subclient: " +
                            $"[{t}] to this datasource: [{createdDatasource.datasourceId}]");
                        throw new EDiscoveryCreationException(XmlEdiscoveryMsg.ResponseCode.ED_ASSOCIATION_CREATION_FAILED, "Failed to associate subclient to the datasource");
                    }
                });
            }
        }
    }

}
