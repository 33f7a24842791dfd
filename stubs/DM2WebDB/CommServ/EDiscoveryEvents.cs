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
                if (info.clientOwners?.owners == null || info.clientOwners.owners.Count == 0)
                    info.clientOwners = new AppMsg.ClientOwners { owners = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { userId = (sender as EdiscoveryHelper)?.UserId ?? 0 } } };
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
    }
}
