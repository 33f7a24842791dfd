// Stand-in for the management server's e-discovery tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbEdiscovery
    {
        /// <summary>The jobs the request asks for (its jobIds, else those of its subclient or client), newest first, as a job list response.</summary>
        public string GetRunningJobSummary(int userId, string jobListRequestXml)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(jobListRequestXml);
            HashSet<string> jobIds = new HashSet<string>(req.Descendants("jobId").Select(e => e.Value).Concat(req.Descendants().Select(e => (string)e.Attribute("jobId"))).Where(v => !string.IsNullOrEmpty(v)));
            string subclientId = CommServ.XMLHandler.First(req, "subclientId");
            string clientId = CommServ.XMLHandler.First(req, "clientId");
            int limit;
            int.TryParse(CommServ.XMLHandler.First(req, "limit"), out limit);
            IEnumerable<Dictionary<string, string>> jobs = WebDbStore.Select("job").Where(j => jobIds.Count > 0 ? jobIds.Contains(WebDbStore.Str(j, "job_id"))
                : subclientId != null && subclientId != "0" ? WebDbStore.Str(j, "subclientId") == subclientId : clientId == null || WebDbStore.Str(j, "clientId") == clientId)
                .OrderByDescending(j => WebDbStore.Int(j, "job_id")).Take(limit > 0 ? limit : int.MaxValue);
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("JobListResponse");
            foreach (Dictionary<string, string> j in jobs)
                resp.Add(new System.Xml.Linq.XElement("jobs", new System.Xml.Linq.XElement("jobSummary", new System.Xml.Linq.XElement("jobId", WebDbStore.Str(j, "job_id")),
                    new System.Xml.Linq.XElement("status", WebDbStore.Str(j, "status")), new System.Xml.Linq.XElement("jobStartTime", WebDbStore.Int(j, "job_start_time")),
                    new System.Xml.Linq.XElement("jobEndTime", WebDbStore.Int(j, "job_end_time")), new System.Xml.Linq.XElement("pendingReason", WebDbStore.Str(j, "pending_reason") ?? string.Empty),
                    new System.Xml.Linq.XElement("totalNumOfFiles", WebDbStore.Int(j, "totalNumOfFiles")), new System.Xml.Linq.XElement("totalFailedFiles", WebDbStore.Int(j, "totalFailedFiles")))));
            return CommServ.XMLHandler.Shape(resp, typeof(JobManagerDataContract.JobListResponse)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        // E-discovery tasks are ediscoveryTask rows: taskId, name (summary), ownerId, xml (the task as saved, with its id).
        private static void SetValue(System.Xml.Linq.XElement holder, string name, object value)
        {
            if (holder.Element(name) != null || holder.Attribute(name) == null)
                holder.SetElementValue(name, value);
            if (holder.Attribute(name) != null)
                holder.SetAttributeValue(name, value);
        }

        /// <summary>The stored tasks (all, or the one with that id, or the owner's) as a commcell profile response.</summary>
        internal static string ProfileTasks(int taskId, int ownerId, WebReportMsg.ProfileTaskProp prop = null)
        {
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("CommcellProfileResp", new System.Xml.Linq.XElement("msg", new System.Xml.Linq.XElement("errorCode", 0)));
            foreach (Dictionary<string, string> t in WebDbStore.Select("ediscoveryTask").Where(t => taskId > 0 ? WebDbStore.Int(t, "taskId") == taskId : ownerId <= 0 || WebDbStore.Int(t, "ownerId") == ownerId)
                .Where(t => string.IsNullOrEmpty(prop?.attrName) || System.Xml.Linq.XElement.Parse(WebDbStore.Str(t, "xml")).DescendantsAndSelf().Any(e => (string)e.Attribute(prop.attrName) == prop.attrVal || (e.Name.LocalName == prop.attrName && !e.HasElements && e.Value == prop.attrVal))))
                resp.Add(System.Xml.Linq.XElement.Parse(WebDbStore.Str(t, "xml")));
            return CommServ.XMLHandler.Shape(resp, typeof(WebReportMsg.CommcellProfileResp)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>Saves the request's tasks: a task without an id gets the next task id, a stored one keeps the task info the request leaves out; returns them as a commcell profile response.</summary>
        public string SaveRequestManagerTask(string requestXml)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(requestXml);
            List<int> ids = new List<int>();
            foreach (System.Xml.Linq.XElement task in req.Elements("tasks").SelectMany(t => t.Element("taskInfo") != null ? new[] { t } : t.Elements()).ToList())
            {
                System.Xml.Linq.XElement info = task.Element("taskInfo") ?? task;
                int id;
                int.TryParse(CommServ.XMLHandler.First(info, "taskId"), out id);
                if (id <= 0)
                    id = WebDbStore.NewId("ediscoveryTask", "taskId");
                string stored = WebDbStore.Value("ediscoveryTask", "xml", "taskId", id);
                if (stored != null && info != task)
                    foreach (System.Xml.Linq.XElement keep in System.Xml.Linq.XElement.Parse(stored).Element("taskInfo").Elements().Where(e => info.Element(e.Name) == null))
                        info.Add(keep);
                SetValue(info, "taskId", id);
                WebDbStore.Upsert("ediscoveryTask", new object[] { "taskId", id }, "name", CommServ.XMLHandler.First(info, "summary"), "ownerId", CommServ.XMLHandler.First(info, "userId"),
                    "xml", new System.Xml.Linq.XElement("tasks", task.Elements()).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
                ids.Add(id);
            }
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("CommcellProfileResp", new System.Xml.Linq.XElement("msg", new System.Xml.Linq.XElement("errorCode", 0)));
            resp.Add(ids.Select(id => System.Xml.Linq.XElement.Parse(WebDbStore.Value("ediscoveryTask", "xml", "taskId", id))));
            return CommServ.XMLHandler.Shape(resp, typeof(WebReportMsg.CommcellProfileResp)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>Replaces the stored tasks the request carries (by task id).</summary>
        public void UpdateEDiscoveryTask(string requestXml)
        {
            SaveRequestManagerTask(requestXml);
        }

        public int GetLatestJobIdForDatasource(int datasourceId)
        {
            return WebDbStore.Select("job", "datasourceId", datasourceId).Select(j => WebDbStore.Int(j, "job_id")).DefaultIfEmpty(0).Max();
        }

        /// <summary>A backup set of the datasource's subclients that has no job yet, or 0.</summary>
        public int getBakupSetIdWithNoJobs(int datasourceId)
        {
            return new dbDatasourceHandler().GetDatasourceProperty(datasourceId, new List<string> { "subclientid" }).Values.Select(int.Parse)
                .Where(sc => WebDbStore.Find("job", "subclientId", sc) == null).Select(sc => WebDbStore.IntValue("subclient", "backupSetId", "id", sc)).FirstOrDefault();
        }

        public int getMailBoxCount(int datasourceId, int subclientId, int crawlType)
        {
            return WebDbStore.Select("mailbox", "subclientId", subclientId).Count;
        }

        public string GetClientJobResultDir(int clientId, int appIdMask)
        {
            return WebDbStore.Value("client", "jobResultDirectory", "id", clientId);
        }

        /// <summary>Keeps the project properties of the request (read back by the get-properties request of the XML interface); returns the reply.</summary>
        public string SetEDiscoveryClientProperties(string requestXml)
        {
            string reply = string.Empty;
            CommServ.XMLHandler.HandleXMLReq(0, 0, 0, ref requestXml, ref reply);
            return reply;
        }

        /// <summary>The client whose host name (or name) is given, or 0.</summary>
        public int getClientIdFromHostName(string hostName, int lookupType)
        {
            return WebDbStore.Int(WebDbStore.Find("client", "hostName", hostName) ?? WebDbStore.Find("client", "name", hostName), "id");
        }

        /// <summary>The application type of the plan's datasources (plan property "App Type"), or -1.</summary>
        public int getDSTypeFromPlanID(int planId)
        {
            int appType;
            return int.TryParse(WebDbStore.Value("planProp", "value", "planId", planId, "name", "App Type"), out appType) ? appType : -1;
        }

        /// <summary>The client's instances of the instance type (instance rows: id, clientId, instanceType).</summary>
        public List<int> GetCloudStorageInstance(int clientId, int instanceType)
        {
            return WebDbStore.Select("instance", "clientId", clientId, "instanceType", instanceType).Select(i => WebDbStore.Int(i, "id")).ToList();
        }

        /// <summary>The entity-extraction rules of the level (entityExtractionRule rows) as XML, with error code 0.</summary>
        public Tuple<int, string, string> GetEntityExtractionRulesSet(object level, bool getDisabled, int userId, int localeId)
        {
            System.Xml.Linq.XElement rules = new System.Xml.Linq.XElement("EntityExtractionRules",
                WebDbStore.Select("entityExtractionRule").Where(r => getDisabled || WebDbStore.Int(r, "enabled") != 0).Select(r => System.Xml.Linq.XElement.Parse(WebDbStore.Str(r, "xml"))));
            return Tuple.Create(0, string.Empty, rules.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        }

        /// <summary>The clients of the client groups the request names (clientGroupMember rows: clientGroupId, clientId), as a generic response with one entity each.</summary>
        public string GetAssociatedEntities(string requestXml)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(requestXml);
            HashSet<string> groups = new HashSet<string>(req.Descendants("clientGroupId").Select(e => e.Value).Concat(req.Descendants().Select(e => (string)e.Attribute("clientGroupId"))).Where(v => !string.IsNullOrEmpty(v) && v != "0"));
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("GenericResponse");
            foreach (Dictionary<string, string> m in WebDbStore.Select("clientGroupMember").Where(m => groups.Contains(WebDbStore.Str(m, "clientGroupId"))))
                resp.Add(new System.Xml.Linq.XElement("response", new System.Xml.Linq.XElement("errorCode", 0),
                    new System.Xml.Linq.XElement("entity", new System.Xml.Linq.XElement("clientId", WebDbStore.Str(m, "clientId")), new System.Xml.Linq.XElement("clientGroupId", WebDbStore.Str(m, "clientGroupId")))));
            return CommServ.XMLHandler.Shape(resp).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>The subclient hierarchy the request XML (an entity hierarchy request) asks for, as response XML.</summary>
        public string GetClientHierarchy(string requestXml)
        {
            AppMsg.GetEntityHierarchyRequest req = new AppMsg.GetEntityHierarchyRequest();
            DbHelper.CopyFrom(requestXml, req);
            return WebDbStore.ToXml(new dmClient().GetClientHierarchy(req));
        }

        /// <summary>An association of one entity named by the given ids and names.</summary>
        public static AppMsg.Associations GetAssociationEntity(CvEntitiesMsg.EntityType type, int clientId, string clientName, int applicationId, string instanceName = "", int instanceId = 0,
            string backupsetName = "", int backupsetId = 0, string subclientName = "", int subclientId = 0, string userName = "", int userId = 0, string userGuid = "")
        {
            return new AppMsg.Associations
            {
                entity = new List<CvEntitiesMsg.GenericEntity>
                {
                    new CvEntitiesMsg.GenericEntity { _type_ = type, entityType = (long)type, clientId = clientId, clientName = clientName, applicationId = applicationId, instanceName = instanceName,
                        instanceId = instanceId, backupsetName = backupsetName, backupsetId = backupsetId, subclientId = subclientId, userName = userName, userId = userId, userGUID = userGuid }
                }
            };
        }

        // Subclients of the association's client (and application, instance, backup set where given) the user may see.
        private static List<Dictionary<string, string>> Subclients(AppMsg.Associations association, int userId)
        {
            CvEntitiesMsg.GenericEntity e = association?.entity?.FirstOrDefault() ?? new CvEntitiesMsg.GenericEntity();
            return WebDbStore.Select("subclient").Where(s => (e.clientId <= 0 || WebDbStore.Int(s, "clientId") == e.clientId) && (e.applicationId <= 0 || WebDbStore.Int(s, "appTypeId") == e.applicationId)
                && (e.instanceId <= 0 || WebDbStore.Int(s, "instanceId") == e.instanceId) && (e.backupsetId <= 0 || WebDbStore.Int(s, "backupSetId") == e.backupsetId)
                && new dmSecurity().CheckPermissionOnEntity(userId, 1, CvEntitiesMsg.EntityType.SUBCLIENT, WebDbStore.Int(s, "id"))).ToList();
        }

        /// <summary>The backup sets of the association's client and application (of the instance unless -1), as a backup set properties response;
        /// a SharePoint set answers the type its row holds (sharepointBackupSetType).</summary>
        public string GetAllBackupsets(AppMsg.Associations association, int userId, int localeId, int instanceId, int propertyLevel)
        {
            return WebDbStore.ToXml(new AppMsg.GetBackupsetPropertiesResponse
            {
                backupsetProperties = Subclients(association, userId).Where(s => instanceId < 0 || WebDbStore.Int(s, "instanceId") == instanceId).GroupBy(s => WebDbStore.Int(s, "backupSetId")).Select(g => new AppMsg.BackupSetInfo
                {
                    backupSetEntity = new CvEntitiesMsg.BackupSetEntity { _type_ = CvEntitiesMsg.EntityType.BackupSet, backupsetId = g.Key, clientId = WebDbStore.Int(g.First(), "clientId"),
                        applicationId = WebDbStore.Int(g.First(), "appTypeId"), instanceId = WebDbStore.Int(g.First(), "instanceId"), backupsetName = WebDbStore.Str(g.First(), "backupSetName") ?? "defaultBackupSet" },
                    sharepointBackupSet = WebDbStore.Str(g.First(), "sharepointBackupSetType") is string type ? new AppMsg.SharepointBackupSetProps
                        { sharepointBackupSetType = (AppMsg.SharepointBackupSetType)Enum.Parse(typeof(AppMsg.SharepointBackupSetType), type, true) } : null
                }).ToList()
            });
        }

        /// <summary>The instances of the association's client and application, as an instance properties response.</summary>
        public string GetAllInstances(AppMsg.Associations association, int userId, int localeId, int propertyLevel)
        {
            return WebDbStore.ToXml(new AppMsg.GetInstancePropertiesResponse
            {
                instanceProperties = Subclients(association, userId).GroupBy(s => WebDbStore.Int(s, "instanceId")).Select(g => new AppMsg.InstanceProperties
                {
                    instance = new CvEntitiesMsg.InstanceEntity { instanceId = g.Key, clientId = WebDbStore.Int(g.First(), "clientId"), applicationId = WebDbStore.Int(g.First(), "appTypeId"),
                        instanceName = WebDbStore.Str(g.First(), "instanceName") ?? "DefaultInstanceName" }
                }).ToList()
            });
        }

        /// <summary>The subclients of the request's client and application, as a subclient properties response.</summary>
        public string GetAllSubclientsForClient(AppMsg.GetSubClientPropertiesRequest req, int userId, int localeId, int pluginType)
        {
            return WebDbStore.ToXml(SubclientsResponse(Subclients(req.association, userId)));
        }

        private static AppMsg.GetSubClientPropertiesResponse SubclientsResponse(IEnumerable<Dictionary<string, string>> subclients)
        {
            return new AppMsg.GetSubClientPropertiesResponse
            {
                subClientProperties = subclients.Select(s => new AppMsg.SubClientInfo
                {
                    subClientEntity = new CvEntitiesMsg.SubClientEntity { _type_ = CvEntitiesMsg.EntityType.SUBCLIENT, subclientId = WebDbStore.Int(s, "id"), clientId = WebDbStore.Int(s, "clientId"),
                        applicationId = WebDbStore.Int(s, "appTypeId"), backupsetId = WebDbStore.Int(s, "backupSetId"), instanceId = WebDbStore.Int(s, "instanceId"), subclientName = WebDbStore.Str(s, "name"),
                        clientName = WebDbStore.Value("client", "name", "id", WebDbStore.Str(s, "clientId")), backupsetName = WebDbStore.Str(s, "backupSetName") ?? "defaultBackupSet" },
                    content = WebDbStore.List(s, "content").Select(c => new AppMsg.SubClientContents { path = c }).ToList()
                }).ToList()
            };
        }

        // A subclient that archives into a datasource carries its id (datasourceId).
        private static IEnumerable<Dictionary<string, string>> ArchivingSubclients(int userId, int datasourceId)
        {
            return WebDbStore.Select("subclient").Where(s => WebDbStore.Int(s, "datasourceId") > 0 && (datasourceId <= 0 || WebDbStore.Int(s, "datasourceId") == datasourceId)
                && (userId <= 0 || new dmSecurity().CheckPermissionOnEntity(userId, 1, CvEntitiesMsg.EntityType.SUBCLIENT, WebDbStore.Int(s, "id"))));
        }

        /// <summary>The datasources the user may see into which some subclient archives.</summary>
        public List<DM2ContentIndexingMsg.SEDataSource> GetArchAssociatedDatasources(int userId)
        {
            return ArchivingSubclients(userId, 0).Select(s => WebDbStore.Int(s, "datasourceId")).Distinct().Select(id => WebDbStore.Find("datasource", "ci_id", id)).Where(d => d != null)
                .Select(d => new DM2ContentIndexingMsg.SEDataSource { datasourceId = WebDbStore.Int(d, "ci_id"), datasourceName = WebDbStore.Str(d, "ci_name"), displayName = WebDbStore.Str(d, "displayName") ?? WebDbStore.Str(d, "ci_name") }).ToList();
        }

        public AppMsg.GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int userId, int datasourceId)
        {
            return SubclientsResponse(ArchivingSubclients(userId, datasourceId));
        }

        /// <summary>The archiving subclients of the client's backup set other than the source subclient.</summary>
        public List<DM2ContentIndexingMsg.ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubClId)
        {
            return WebDbStore.Select("subclient", "backupSetId", backupSetId, "clientId", clientId).Where(s => WebDbStore.Str(s, "id") != sourceSubClId && WebDbStore.Int(s, "datasourceId") > 0)
                .Select(s => new DM2ContentIndexingMsg.ArchivingSubclientInfo()).ToList();
        }

        /// <summary>The archiving rule of the subclient; null where it archives nowhere.</summary>
        public DM2ContentIndexingMsg.ArchivingSubclientInfo getArchiveRule(int subClientId)
        {
            return WebDbStore.IntValue("subclient", "datasourceId", "id", subClientId) > 0 ? new DM2ContentIndexingMsg.ArchivingSubclientInfo() : null;
        }

        /// <summary>The proxy role of the client (or pseudo-client) serving the filer; null where the client is unknown.</summary>
        public DM2ContentIndexingMsg.ProxyRoleResp getProxyRole(int clientId, string filerName, bool isPseudoClient)
        {
            return WebDbStore.Find("client", "id", clientId) != null ? new DM2ContentIndexingMsg.ProxyRoleResp() : null;
        }

        /// <summary>File-storage-optimisation projects of the user (project rows of type FSO): their count and datasources' sizes.</summary>
        public WebReportMsg.GenericActivateSummary getFSOSummary(int userId)
        {
            return Summary(WebDbStore.Select("project", "type", "FSO").Where(p => userId <= 0 || WebDbStore.Int(p, "ownerId") == userId));
        }

        /// <summary>Data-protection request projects (project rows of type GDPR) of the user the request names.</summary>
        public WebReportMsg.GenericActivateSummary getGDPRSummary(string requestXml)
        {
            int userId;
            int.TryParse(CommServ.XMLHandler.First(System.Xml.Linq.XElement.Parse(requestXml), "userId"), out userId);
            return Summary(WebDbStore.Select("project", "type", "GDPR").Where(p => userId <= 0 || WebDbStore.Int(p, "ownerId") == userId));
        }

        private static WebReportMsg.GenericActivateSummary Summary(IEnumerable<Dictionary<string, string>> projects)
        {
            List<Dictionary<string, string>> list = projects.ToList();
            return new WebReportMsg.GenericActivateSummary
            {
                totalCount = list.Count,
                totalOpenRequests = list.Count(p => WebDbStore.Str(p, "status") != "closed"),
                totalNewRequests = list.Count(p => WebDbStore.Str(p, "status") == "new"),
                totalCustodians = list.Sum(p => WebDbStore.List(p, "custodians").Count),
                totalEmails = list.Sum(p => (long)WebDbStore.Int(p, "totalEmails")),
                totalSizeOfFiles = list.Sum(p => (long)WebDbStore.Int(p, "totalSizeOfFiles"))
            };
        }

        /// <summary>The mailboxes of the request's subclient (mailbox rows), as email associations.</summary>
        public string GetEmailPolicyAssociation(IdaMsg.GetEmailPolicyAssociationReq req)
        {
            int subclientId = req.emailAssociation?.subclientEntity?.subclientId ?? 0;
            return WebDbStore.ToXml(new IdaMsg.GetEmailAssociationsResp
            {
                associations = WebDbStore.Select("mailbox", "subclientId", subclientId).Select(m => new IdaMsg.EmailPolicyAssociation
                {
                    subclientEntity = new CvEntitiesMsg.SubClientEntity { subclientId = subclientId },
                    userMailBoxInfo = new IdaMsg.UserMailBoxInfo
                    {
                        smtpAdrress = WebDbStore.Str(m, "smtpAddress"), displayName = WebDbStore.Str(m, "displayName"), aliasName = WebDbStore.Str(m, "aliasName"),
                        user = new CvEntitiesMsg.UserEntity { userGUID = WebDbStore.Str(m, "userGuid"), userName = WebDbStore.Str(m, "userName") },
                        lastArchiveJobRanTime = new IdaMsg.MailboxJobTime { time = WebDbStore.Int(m, "lastArchiveJobTime") }
                    }
                }).ToList()
            });
        }

        /// <summary>The directory services named in the provider table (passwords only where asked), as a provider list response.</summary>
        public string GetNamedServer(int userId, int localeId, string requestXml)
        {
            bool withPassword = CommServ.XMLHandler.First(System.Xml.Linq.XElement.Parse(requestXml), "getPassword") == "true";
            return WebDbStore.ToXml(new EVGuiMsg.UMDSProviderListResp
            {
                providers = WebDbStore.Select("provider").Select(p => new AppMsg.UMDSProvider { serviceType = WebDbStore.Int(p, "serviceType"), connectName = WebDbStore.Str(p, "name"),
                    login = WebDbStore.Str(p, "userName"), password = withPassword ? WebDbStore.Str(p, "password") : null, useSecureLdap = WebDbStore.Int(p, "secureLdap") }).ToList()
            });
        }

        /// <summary>The plans (planProp rows) for the application type, or with none set, as XML.</summary>
        public string GetEligibleDCPlans(int userId, int simPackageId, bool contentAnalyzerEnabled, bool entityPolicyEnabled, bool ciPolicyEnabled, ApiMsg.ContentIndexing_Target_App appType)
        {
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("EligibleDCPlans");
            foreach (string planId in WebDbStore.Select("planProp").Select(p => WebDbStore.Str(p, "planId")).Distinct())
            {
                string app = WebDbStore.Value("planProp", "value", "planId", planId, "name", "App Type");
                if ((app == null || app == ((int)appType).ToString()) && (!entityPolicyEnabled || WebDbStore.Value("planProp", "value", "planId", planId, "name", "Entity Extraction Policy Id") != null))
                    resp.Add(new System.Xml.Linq.XElement("plan", new System.Xml.Linq.XAttribute("planId", planId), new System.Xml.Linq.XAttribute("planName", WebDbStore.Value("planProp", "value", "planId", planId, "name", "Name") ?? planId)));
            }
            return resp.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}
