// Stand-in for the management server's answers to the events of EDiscoverySvc, which the start subscribes: e-discovery
// clients, their service users, edge drives, plans, backup sets and subclients kept in the stand-in's tables, and
// browses of this machine's folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.pelvevel.biz.Ediscovery;

namespace DM2WebDB.CommServ
{
    public static class EDiscoveryEvents
    {
        /// <summary>Creates the client row and stores its e-discovery properties (plan, associations, owners: the creator when none are given).</summary>
        public static void CreatePseudoClient(object sender, CreateClientEventArgs args)
        {
            AppMsg.CreatePseudoClientRequest req = args.ConfigRequest;
            string name = req.entity?.clientName;
            AppMsg.GenericEntityResponse resp = new AppMsg.GenericEntityResponse();
            if (string.IsNullOrWhiteSpace(name) || WebDbStore.Find("client", "name", name) != null)
            {
                resp.errorCode = 2;
                resp.errorString = string.IsNullOrWhiteSpace(name) ? "No client name" : "Client " + name + " exists";
            }
            else
            {
                int clientId = WebDbStore.NewId("client", "id");
                WebDbStore.Insert("client", "id", clientId, "name", name, "hostName", name, "guid", Guid.NewGuid().ToString().ToUpperInvariant(),
                    "commCellNumber", 1, "clientType", (int)req.clientInfo.clientType, "planId", req.clientInfo.plan?.planId ?? 0);
                AppMsg.EDiscoveryInfo info = req.clientInfo.edgeDrivePseudoClientProperties?.eDiscoveryInfo ?? new AppMsg.EDiscoveryInfo();
                info.plan = info.plan ?? req.clientInfo.plan;
                if (!(info.userCapabilities?.Count > 0))
                    info.userCapabilities = req.clientInfo.edgeDrivePseudoClientProperties?.edgeDriveAssociations?.userCapabilities;
                int creatorId = (sender as EdiscoveryHelper)?.UserId ?? 0;
                if (info.clientOwners?.owners == null || info.clientOwners.owners.Count == 0)
                    info.clientOwners = new AppMsg.ClientOwners { owners = new List<CvEntitiesMsg.GenericEntity> {
                        new CvEntitiesMsg.GenericEntity { userId = creatorId, userName = dmSecurity.getUserNameFromUserId(creatorId) } } };
                string set = WebDbStore.ToXml(new AppMsg.SetEDiscoveryClientPropertiesRequest { eDiscoveryClientProp = new AppMsg.EDiscoveryClientProperties
                {
                    eDiscoveryClient = new CvEntitiesMsg.ClientEntity { clientId = clientId, clientName = name },
                    eDiscoveryClientInfo = info
                } }), reply = null;
                XMLHandler.HandleXMLReq(0, 0, 0, ref set, ref reply);
                resp.entity = new CvEntitiesMsg.GenericEntity { clientId = clientId, clientName = name };
            }
            args.CreateClientResponse = WebDbStore.ToXml(new AppMsg.CreatePseudoClientResponse { response = resp });
        }

        /// <summary>Creates each user of the request with the next user id; a name in use answers an error for it.</summary>
        public static void CreateUser(object sender, UserEventArgs args)
        {
            AppMsg.CreateUserRequest req = XmlManagedMsg.XMLDecoder.ReadXml<AppMsg.CreateUserRequest>(args.UserRequestXml);
            AppMsg.CreateUserResponse resp = new AppMsg.CreateUserResponse { response = new List<AppMsg.GenericEntityResponse>() };
            foreach (AppMsg.UserInfo user in req.users ?? new List<AppMsg.UserInfo>())
            {
                string name = user.userEntity?.userName;
                if (string.IsNullOrWhiteSpace(name) || WebDbStore.Find("user", "userName", name) != null)
                {
                    resp.response.Add(new AppMsg.GenericEntityResponse { errorCode = 2, errorString = "User " + name + " exists" });
                    continue;
                }
                int userId = WebDbStore.NewId("user", "userId");
                WebDbStore.Insert("user", "userId", userId, "userName", name, "userGuid", Guid.NewGuid().ToString().ToUpperInvariant(), "email", user.email, "enabled", user.enableUser ? 1 : 0);
                resp.response.Add(new AppMsg.GenericEntityResponse { entity = new CvEntitiesMsg.GenericEntity { userId = userId, userName = name } });
            }
            args.UserResponseXml = WebDbStore.ToXml(resp);
        }

        /// <summary>Deletes the user (by id, else by name) and hands what it owned to the new owner.</summary>
        public static void DeleteUser(object sender, UserDeleteEventArgs args)
        {
            Dictionary<string, string> user = args.ToBeDeletedUser.userId > 0 ? WebDbStore.Find("user", "userId", args.ToBeDeletedUser.userId) : WebDbStore.Find("user", "userName", args.ToBeDeletedUser.userName);
            if (user != null)
            {
                WebDbStore.Delete("user", "userId", WebDbStore.Str(user, "userId"));
                WebDbStore.Update("edgeDrive", new object[] { "userId", WebDbStore.Str(user, "userId") }, "userId", args.NewUser?.userId ?? 0);
            }
            args.DeleteResponse = WebDbStore.ToXml(new AppMsg.GenericResp { errorCode = user == null ? 2 : 0, errorMessage = user == null ? "No such user" : string.Empty });
        }

        /// <summary>Gives an existing user an edge drive on the index server; an unknown user or no index server answers an error.</summary>
        public static void ConfigureEdge(object sender, EdgeDriveEventArgs args)
        {
            Dictionary<string, string> indexServer = WebDbStore.Select("indexServer").FirstOrDefault();
            AppMsg.GenericEntityResponse resp = new AppMsg.GenericEntityResponse();
            if (WebDbStore.Find("user", "userId", args.UserId) == null)
            {
                resp.errorCode = 2;
                resp.errorString = "No such user";
            }
            else if (indexServer == null)
            {
                resp.errorCode = 10005;
                resp.errorString = "No index server";
            }
            else
            {
                WebDbStore.Upsert("edgeDrive", new object[] { "userId", args.UserId }, "clientId", WebDbStore.Str(indexServer, "clientId"));
                resp.entity = new CvEntitiesMsg.GenericEntity { userId = args.UserId, clientId = WebDbStore.Int(indexServer, "clientId") };
            }
            args.configureResp = new AppMsg.CreateSyncWebFolderResp { response = resp };
        }

        /// <summary>The plan of the plan table (its stored PlanInfo), or an error for an unknown plan.</summary>
        public static void GetPlanDetail(object sender, PlanEventArgs args)
        {
            string xml = WebDbStore.Value("plan", "xml", "planId", args.PlanId);
            if (xml == null)
                args.PlanError = new ApiMsg.GenericResp { errorCode = 2, errorMessage = "No plan " + args.PlanId };
            else
                args.PlanResponse = XmlManagedMsg.XMLDecoder.ReadXml<ApiMsg.PlanInfo>(xml);
        }

        /// <summary>Deletes the named backup set of the named client.</summary>
        public static void DeleteBackupSet(object sender, EdiscoveryBackupSetDeleteEventArgs args)
        {
            WebDbStore.Delete("backupSet", "clientId", WebDbStore.Value("client", "id", "name", args.ClientName) ?? "0", "name", args.BackupSetName);
        }

        /// <summary>Creates the backup set the request names on its client with the next id.</summary>
        public static void CreateBackupSet(object sender, CreateBackupSetEventArgs args)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(args.CreateReqXml);
            string clientId = XMLHandler.First(req, "clientId") ?? WebDbStore.Value("client", "id", "name", XMLHandler.First(req, "clientName") ?? string.Empty), name = XMLHandler.First(req, "backupsetName");
            AppMsg.GenericEntityResponse resp = new AppMsg.GenericEntityResponse();
            if (WebDbStore.Find("client", "id", clientId ?? "0") == null || string.IsNullOrEmpty(name) || WebDbStore.Find("backupSet", "clientId", clientId, "name", name) != null)
            {
                resp.errorCode = 2;
                resp.errorString = "Cannot create backup set " + name;
            }
            else
            {
                int id = WebDbStore.NewId("backupSet", "id");
                WebDbStore.Insert("backupSet", "id", id, "clientId", clientId, "name", name, "xml", args.CreateReqXml);
                resp.entity = new CvEntitiesMsg.GenericEntity { backupsetId = id, clientId = int.Parse(clientId), backupsetName = name };
            }
            args.CreateResponse = WebDbStore.ToXml(new AppMsg.GenericResponse { response = new List<AppMsg.GenericEntityResponse> { resp } });
        }

        /// <summary>Creates the subclient the request names under its client and backup set with the next id.</summary>
        public static void CreateSubclient(object sender, CreateSubclientEventArgs args)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(args.CreateReqXml);
            string clientId = XMLHandler.First(req, "clientId") ?? "0", name = XMLHandler.First(req, "subclientName");
            AppMsg.GenericEntityResponse resp = new AppMsg.GenericEntityResponse();
            if (WebDbStore.Find("client", "id", clientId) == null || string.IsNullOrEmpty(name))
            {
                resp.errorCode = 2;
                resp.errorString = "Cannot create subclient " + name + " on client " + clientId;
            }
            else
            {
                int id = WebDbStore.NewId("subclient", "id");
                WebDbStore.Insert("subclient", "id", id, "clientId", clientId, "name", name, "backupSetId", XMLHandler.First(req, "backupsetId"), "instanceId", XMLHandler.First(req, "instanceId"),
                    "appTypeId", XMLHandler.First(req, "applicationId"), "guid", Guid.NewGuid().ToString().ToUpperInvariant(), "content", XMLHandler.First(req, "path"));
                resp.entity = new CvEntitiesMsg.GenericEntity { subclientId = id, clientId = int.Parse(clientId) };
            }
            args.CreateResponse = WebDbStore.ToXml(new AppMsg.CreateSubClientResponse { response = resp });
        }

        /// <summary>Deletes the subclients the associations name.</summary>
        public static void DeleteSubclient(object sender, DeleteSubclientEventArgs args)
        {
            int deleted = (args.Associations?.entity ?? new List<CvEntitiesMsg.GenericEntity>()).Sum(e => WebDbStore.Delete("subclient", "id", e.subclientId));
            args.DeleteResponse = WebDbStore.ToXml(new AppMsg.GenericResp { errorCode = deleted == 0 ? 2 : 0, errorMessage = deleted == 0 ? "No such subclient" : string.Empty });
        }

        /// <summary>The folders (and, unless only folders are asked, files) of the path on this machine, for a known client.</summary>
        public static void BrowseFSClient(object sender, BrowseFSClientEventArgs args)
        {
            if (WebDbStore.Find("client", "id", args.ClientId) == null || !Directory.Exists(args.Path))
                return;
            DirectoryInfo dir = new DirectoryInfo(args.Path);
            IEnumerable<FileSystemInfo> items = args.ShowFoldersOnly ? dir.GetDirectories() : dir.GetFileSystemInfos();
            args.MachineResp = WebDbStore.ToXml(new AppMsg.MachineBrowseResp
            {
                path = args.Path,
                browseItems = items.Select(i => new AppMsg.MachineBrowseItem { name = i.Name, fullPath = i.FullName, fileType = i is DirectoryInfo ? 1UL : 0UL,
                    fileSize = (i as FileInfo)?.Length ?? 0, utime = (ulong)new DateTimeOffset(i.LastWriteTimeUtc).ToUnixTimeSeconds() }).ToList()
            });
        }

        /// <summary>The cloud storage items (cloudStorageItem rows: clientId, path, name, isFolder, size) under the asked path of the asked client.</summary>
        public static void BrowseCloudStorage(object sender, MachineBrowseEventArgs args)
        {
            string path = args.BrowseRequest?.path ?? "/";
            args.BrowseResponse = new AppMsg.MachineBrowseResp
            {
                path = path,
                browseItems = WebDbStore.Select("cloudStorageItem", "clientId", args.BrowseRequest?.clientEntity?.clientId ?? 0, "path", path).Select(i => new AppMsg.MachineBrowseItem
                {
                    name = WebDbStore.Str(i, "name"), fullPath = path.TrimEnd('/') + "/" + WebDbStore.Str(i, "name"), fileType = (ulong)WebDbStore.Int(i, "isFolder"), fileSize = WebDbStore.Int(i, "size")
                }).ToList()
            };
        }

        /// <summary>The browse request message carries no fields here, so the answer is an error saying so.</summary>
        public static void DoBrowse(object sender, BrowseCloudAppsEventArgs args)
        {
            args.BrowseResponse = new databrowseDataContract.BrowseResponseList { browseResponses = new List<databrowseDataContract.BrowseResponse> { new databrowseDataContract.BrowseResponse
            {
                messages = new List<databrowseDataContract.BrowseError> { new databrowseDataContract.BrowseError { errorMessage = "No cloud application browse on this machine" } }
            } } };
        }

        /// <summary>The access nodes of the backup set (spMemberServer rows: backupSetId, clientId, clientName); sites are not kept here.</summary>
        public static void SharepointV2Browse(object sender, SharepointV2EventArgs args)
        {
            if (args.Type != SharepointBrowseEventType.AccessNodes)
                return;
            args.AccessNodesResp = new AppMsg.GetSPMemberServersResponse { spMemberServers = new AppMsg.MemberServers { memberServers = WebDbStore.Select("spMemberServer", "backupSetId", args.BackupSetId)
                .Select(m => new AppMsg.MemberServer { client = new CvEntitiesMsg.GenericEntity { clientId = WebDbStore.Int(m, "clientId"), clientName = WebDbStore.Str(m, "clientName") } }).ToList() } };
        }

        /// <summary>Queues the work request for the client or client group (workQueue rows); a client that does not exist fails it.</summary>
        public static void SubmitWorkQueue(object sender, WorkQueueEventArgs args)
        {
            args.EventResult = args.ClientGroupId > 0 || WebDbStore.Find("client", "id", args.ClientId) != null;
            if (args.EventResult)
                WebDbStore.Insert("workQueue", "id", WebDbStore.NewId("workQueue", "id"), "clientId", args.ClientId, "clientGroupId", args.ClientGroupId, "xml", args.WQReqXML, "sentInfo", args.SentInfo);
        }
    }
}
