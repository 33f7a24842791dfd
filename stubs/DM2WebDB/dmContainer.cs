// Stand-in for the management server's containers (review sets, download sets) tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmContainer
    {
        [Flags]
        public enum Container_Access
        {
            NO_ACCESS = 0,
            VIEW = 1,
            EDIT = 2,
            DELETE = 4,
            RESTORE = 8,
            SHARE = 16,
            PERMISSION_MANAGE = 32,
            TAKE_OWNERSHIP = 64,
            ALL_ACCESS = 127,
            DM_CONTAINER_ACCESS_EDIT = EDIT,
            DM_CONTAINER_ACCESS_RESTORE = RESTORE,
            C_FP_CONTAINER_EDIT = EDIT,
            Spec_DownloadSet_Read_Write = VIEW | EDIT
        }

        // A container row: containerId, containerGuid, containerName, entityType, userGuid (owner), cloudId; shares are containerShare rows (userGuid, access flags).
        private static Dictionary<string, string> ByGuid(string containerGuid)
        {
            return WebDbStore.Find("container", "containerGuid", containerGuid);
        }

        private static Dictionary<string, string> ById(int containerId)
        {
            return WebDbStore.Find("container", "containerId", containerId);
        }

        public int GetContainerId(string containerGuid)
        {
            return WebDbStore.Int(ByGuid(containerGuid), "containerId");
        }

        public string getContainerGuid(int containerId)
        {
            return WebDbStore.Str(ById(containerId), "containerGuid");
        }

        /// <summary>The GUID of the user's container of that name and type; the container is created when the user has none.</summary>
        public string getContainerGuid(string containerName, int entityType, string userGuid)
        {
            Dictionary<string, string> c = WebDbStore.Find("container", "containerName", containerName, "entityType", entityType, "userGuid", userGuid);
            if (c != null)
                return WebDbStore.Str(c, "containerGuid");
            string guid = Guid.NewGuid().ToString();
            WebDbStore.Insert("container", "containerId", WebDbStore.NewId("container", "containerId"), "containerGuid", guid, "containerName", containerName, "entityType", entityType, "userGuid", userGuid);
            return guid;
        }

        public string GetContainerName(string containerGuid)
        {
            return WebDbStore.Str(ByGuid(containerGuid), "containerName");
        }

        public static string[] getContainerListAsStrings(string userGuid)
        {
            HashSet<string> shared = new HashSet<string>(WebDbStore.Select("containerShare", "userGuid", userGuid).Select(s => WebDbStore.Str(s, "containerId")));
            return WebDbStore.Select("container").Where(c => WebDbStore.Str(c, "userGuid") == userGuid || shared.Contains(WebDbStore.Str(c, "containerId")))
                .Select(c => WebDbStore.Str(c, "containerGuid")).ToArray();
        }

        public int SetCloudId(string containerGuid, int cloudId)
        {
            WebDbStore.Update("container", new object[] { "containerGuid", containerGuid }, "cloudId", cloudId);
            return cloudId;
        }

        public string getDeDupliateFieldsForSet(int containerId)
        {
            return WebDbStore.Str(ById(containerId), "dedupFields");
        }

        public bool isMigrationPending(int containerId)
        {
            return WebDbStore.Int(ById(containerId), "migrationPending") != 0;
        }

        /// <summary>The container capabilities (flags of Container_Access) the user's groups grant, or all for the master group.</summary>
        public long GetContainerCapability(string userGuid)
        {
            int userId = dmSecurity.getUserIdFromUserGuid(userGuid);
            dmSecurity security = new dmSecurity();
            if (security.GetGroupIdsOfUser(userId).Contains(security.GetMasterGroupID()))
                return (long)Container_Access.ALL_ACCESS;
            return security.GetGroupIdsOfUser(userId).Select(g => (long)WebDbStore.IntValue("group", "containerCapability", "groupId", g)).Aggregate(0L, (a, b) => a | b);
        }

        /// <summary>True for the owner, the master group, or a share of the container granting the access.</summary>
        public bool checkContainerAcces(string userGuid, int containerId, int entityType, Container_Access access)
        {
            Dictionary<string, string> c = ById(containerId);
            if (c == null)
                return false;
            if (WebDbStore.Str(c, "userGuid") == userGuid || (GetContainerCapability(userGuid) & (long)Container_Access.ALL_ACCESS) == (long)Container_Access.ALL_ACCESS)
                return true;
            Container_Access granted = (Container_Access)WebDbStore.IntValue("containerShare", "access", "containerId", containerId, "userGuid", userGuid);
            return (granted & access) == access;
        }

        /// <summary>Removes the result items (by id) from the container; returns how many it removed.</summary>
        public int DeleteContainerItems(List<string> resultItemList, string containerGuid)
        {
            return resultItemList.Sum(id => WebDbStore.Delete("containerItem", "containerGuid", containerGuid, "resultItemId", id));
        }

        private static DM2ContentIndexingDataContract.Container ToContainer(Dictionary<string, string> c)
        {
            return c == null ? null : new DM2ContentIndexingDataContract.Container
            {
                containerId = WebDbStore.Int(c, "containerId"), containerGuid = WebDbStore.Str(c, "containerGuid"), containerName = WebDbStore.Str(c, "containerName"),
                comment = WebDbStore.Str(c, "comment"), attribute = WebDbStore.Int(c, "attribute"), cloudId = WebDbStore.Int(c, "cloudId"),
                containerType = (DM2ContentIndexingDataContract.DM2EntityType)WebDbStore.Int(c, "entityType"),
                containerOwnerType = (DM2ContentIndexingDataContract.DM2OwnerType)WebDbStore.Int(c, "ownerType"),
                ownerInfo = new DM2ContentIndexingDataContract.UserInfo { userGuid = WebDbStore.Str(c, "userGuid"), userName = dmSecurity.getUserName(WebDbStore.Str(c, "userGuid")) }
            };
        }

        /// <summary>The container of that GUID as the message the review-set index reads.</summary>
        public DM2ContentIndexingMsg.Container GetContainer(string containerGuid)
        {
            return com.pelvevel.biz.common.GenericConverter.Convert(ToContainer(ByGuid(containerGuid)), typeof(DM2ContentIndexingDataContract.Container), typeof(DM2ContentIndexingMsg.Container)) as DM2ContentIndexingMsg.Container;
        }

        public DM2ContentIndexingDataContract.Container GetContainer(int containerId, string containerGuid)
        {
            return ToContainer(containerId > 0 ? ById(containerId) : ByGuid(containerGuid));
        }

        /// <summary>The container's cloud, also of a deleted container (its row is kept for the cleanup of its index core, which runs after the delete).</summary>
        public DM2ContentIndexingDataContract.Container GetCloudInfo(int containerId)
        {
            return ToContainer(ById(containerId) ?? WebDbStore.Find("deletedContainer", "containerId", containerId));
        }

        /// <summary>Creates the container of the request (a container of that name and type the user has already answers error 4508), or updates the one it names.</summary>
        public object CreateContainerReq(object request)
        {
            DM2ContentIndexingDataContract.ContainerOperationReq req = (DM2ContentIndexingDataContract.ContainerOperationReq)request;
            DM2ContentIndexingDataContract.Container c = req.container;
            if (req.operationType != CommonDataContract.OperationType.UPDATE)
            {
                if (WebDbStore.Find("container", "containerName", c.containerName, "entityType", (int)req.entityType, "userGuid", req.userGuid) != null)
                    return new CVGuiDataContract.GenericResp { errorCode = 4508, errorMessage = "Container " + c.containerName + " exists" };
                int id = WebDbStore.NewId("container", "containerId");
                WebDbStore.Insert("container", "containerId", id, "containerGuid", Guid.NewGuid().ToString(), "containerName", c.containerName, "entityType", (int)req.entityType,
                    "userGuid", req.userGuid, "comment", c.comment, "attribute", c.attribute, "cloudId", c.cloudId, "ownerType", (int)c.containerOwnerType);
                return new DM2ContentIndexingDataContract.ContainerOperationResp { container = ToContainer(ById(id)) };
            }
            Dictionary<string, string> existing = c.containerId > 0 ? ById(c.containerId) : ByGuid(c.containerGuid);
            if (existing == null || !checkContainerAcces(req.userGuid, WebDbStore.Int(existing, "containerId"), (int)req.entityType, Container_Access.EDIT))
                return new CVGuiDataContract.GenericResp { errorCode = existing == null ? 4502 : 9503, errorMessage = existing == null ? "No such container" : "No edit access to the container" };
            WebDbStore.Update("container", new object[] { "containerId", WebDbStore.Str(existing, "containerId") }, "containerName", c.containerName ?? WebDbStore.Str(existing, "containerName"),
                "comment", c.comment ?? WebDbStore.Str(existing, "comment"), "attribute", c.attribute);
            return new DM2ContentIndexingDataContract.ContainerOperationResp { container = ToContainer(ById(WebDbStore.Int(existing, "containerId"))) };
        }

        /// <summary>The user's containers (owned or shared) of the request's type, or those the request lists.</summary>
        public object GetContainerList(object request)
        {
            DM2ContentIndexingDataContract.GetContainersReq req = (DM2ContentIndexingDataContract.GetContainersReq)request;
            HashSet<string> asked = new HashSet<string>((req.containers ?? new List<DM2ContentIndexingDataContract.Container>()).Select(c => c.containerGuid ?? c.containerId.ToString()));
            HashSet<string> visible = new HashSet<string>(getContainerListAsStrings(req.userGuid));
            return new DM2ContentIndexingDataContract.GetContainersResp
            {
                containers = WebDbStore.Select("container", "entityType", (int)req.entityType).Where(c => visible.Contains(WebDbStore.Str(c, "containerGuid"))
                    && (asked.Count == 0 || asked.Contains(WebDbStore.Str(c, "containerGuid")) || asked.Contains(WebDbStore.Str(c, "containerId")))).Select(ToContainer).ToList()
            };
        }

        public int GetContainerCount(int entityType, string userGuid)
        {
            return WebDbStore.Select("container", "entityType", entityType, "userGuid", userGuid).Count;
        }

        /// <summary>Deletes the request's containers the user may delete, with their items and shares.</summary>
        public object DeleteContainerReq(object request)
        {
            DM2ContentIndexingDataContract.ContainerDeleteRequest req = (DM2ContentIndexingDataContract.ContainerDeleteRequest)request;
            List<string> refused = new List<string>();
            foreach (DM2ContentIndexingDataContract.Container c in req.containers ?? new List<DM2ContentIndexingDataContract.Container>())
            {
                Dictionary<string, string> row = c.containerId > 0 ? ById(c.containerId) : ByGuid(c.containerGuid);
                if (row == null || !checkContainerAcces(req.userInfo.userGuid, WebDbStore.Int(row, "containerId"), (int)req.entityType, Container_Access.DELETE))
                {
                    refused.Add(c.containerGuid ?? c.containerId.ToString());
                    continue;
                }
                WebDbStore.Delete("resultSetItem", "containerGuid", WebDbStore.Str(row, "containerGuid"));
                WebDbStore.Delete("containerShare", "containerId", WebDbStore.Str(row, "containerId"));
                WebDbStore.Insert("deletedContainer", row.SelectMany(p => new object[] { p.Key, p.Value }).ToArray());
                WebDbStore.Delete("container", "containerId", WebDbStore.Str(row, "containerId"));
            }
            return new CVGuiDataContract.GenericResp { errorCode = refused.Count == 0 ? 0 : 9503, errorMessage = refused.Count == 0 ? string.Empty : "Not deleted: " + string.Join(",", refused) };
        }

        private static DM2ContentIndexingDataContract.UserDetailsAndCapabilities Sharing(string userGuid, long capabilities)
        {
            return new DM2ContentIndexingDataContract.UserDetailsAndCapabilities { userGuid = userGuid, userId = dmSecurity.getUserIdFromUserGuid(userGuid), userName = dmSecurity.getUserName(userGuid), capabilities = capabilities };
        }

        /// <summary>The owner and the users the container (the request's entityId) is shared with, with their capabilities.</summary>
        public object getSharedUserAndGroupsOnEntity(object request)
        {
            int containerId;
            int.TryParse(CommServ.XMLHandler.First(System.Xml.Linq.XElement.Parse(WebDbStore.ToXml(request)), "entityId"), out containerId);
            Dictionary<string, string> c = ById(containerId);
            List<DM2ContentIndexingDataContract.UserDetailsAndCapabilities> users = WebDbStore.Select("containerShare", "containerId", containerId)
                .Select(s => Sharing(WebDbStore.Str(s, "userGuid"), WebDbStore.Int(s, "access"))).ToList();
            if (c != null)
                users.Insert(0, Sharing(WebDbStore.Str(c, "userGuid"), (long)Container_Access.ALL_ACCESS));
            return new DM2ContentIndexingDataContract.GetUserAndGroupListForSharingResp
            {
                shareUserAndGroupCapabilityList = new DM2ContentIndexingDataContract.ShareUserAndGroupCapabilityList { userDetailsAndCapabilities = users }
            };
        }

        /// <summary>Shares the container with the listed users (or, for excluded ones, stops sharing); the caller needs the manage permission on it.</summary>
        public object setSharedUserAndGroupsOnEntity(object request)
        {
            DM2ContentIndexingDataContract.UpdateShareCapabilitiesOperationReq req = (DM2ContentIndexingDataContract.UpdateShareCapabilitiesOperationReq)request;
            if (!checkContainerAcces(req.userGuid, req.entityId, (int)req.entityType, Container_Access.PERMISSION_MANAGE))
                return new DM2ContentIndexingDataContract.GenericResp { errorCode = 9503, errorMessage = "No permission to share container " + req.entityId };
            foreach (DM2ContentIndexingDataContract.UserDetailsAndCapabilities u in req.shareUserAndGroupCapabilityList?.userDetailsAndCapabilities ?? new List<DM2ContentIndexingDataContract.UserDetailsAndCapabilities>())
            {
                string guid = u.userGuid ?? dmSecurity.getUserGuidFromUserId(u.userId);
                if (u.exclude)
                    WebDbStore.Delete("containerShare", "containerId", req.entityId, "userGuid", guid);
                else
                    WebDbStore.Upsert("containerShare", new object[] { "containerId", req.entityId, "userGuid", guid }, "access", u.capabilities);
            }
            return new DM2ContentIndexingDataContract.GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        /// <summary>The users a container can be shared with (every user but the caller).</summary>
        public object getUserAndUserGroupsForSharing(object request, object siteMode)
        {
            DM2ContentIndexingDataContract.GetAllUserAndGroupListReq req = (DM2ContentIndexingDataContract.GetAllUserAndGroupListReq)request;
            return new DM2ContentIndexingDataContract.GetAllUserAndGroupListResp
            {
                shareUserAndGroupCapabilityList = new DM2ContentIndexingDataContract.ShareUserAndGroupCapabilityList
                {
                    userDetailsAndCapabilities = WebDbStore.Select("user").Where(u => WebDbStore.Str(u, "userGuid") != req.user?.userGuid).Select(u => Sharing(WebDbStore.Str(u, "userGuid"), 0)).ToList()
                }
            };
        }

        /// <summary>The next batch of the container's items after the given item id that still hold their XML, each read back as its message.</summary>
        public IList<MigrationItem> GetItemsForContainer(string containerGuid, string lastResultSetId, int batchSize)
        {
            long last;
            long.TryParse(lastResultSetId, out last);
            return WebDbStore.Select("resultSetItem", "containerGuid", containerGuid).Where(i => WebDbStore.Int(i, dmResultSet.Columns.ID.ToString()) > last && !string.IsNullOrEmpty(WebDbStore.Str(i, dmResultSet.Columns.INFO.ToString())))
                .OrderBy(i => WebDbStore.Int(i, dmResultSet.Columns.ID.ToString())).Take(batchSize > 0 ? batchSize : int.MaxValue)
                .Select(i => new MigrationItem { ResultSetId = WebDbStore.Str(i, dmResultSet.Columns.ID.ToString()), ResultSetInfoId = WebDbStore.Int(i, dmResultSet.Columns.ID.ToString()), Item = Decode(WebDbStore.Str(i, dmResultSet.Columns.INFO.ToString())) })
                .Where(m => m.Item != null).ToList();
        }

        private static object Decode(string xml)
        {
            Type type = CommServ.XMLHandler.MessageType(System.Xml.Linq.XElement.Parse(xml).Name.LocalName);
            return type == null ? null : new System.Xml.Serialization.XmlSerializer(type).Deserialize(new System.IO.StringReader(xml));
        }

        /// <summary>The container (null when it no longer exists).</summary>
        public DM2ContentIndexingMsg.Container GetCachedContainer(string containerGuid)
        {
            Dictionary<string, string> c = ByGuid(containerGuid);
            return c == null ? null : new DM2ContentIndexingMsg.Container
            {
                containerId = WebDbStore.Int(c, "containerId"), containerGuid = containerGuid, containerName = WebDbStore.Str(c, "containerName"),
                attribute = WebDbStore.Int(c, "attribute"), cloudId = WebDbStore.Int(c, "cloudId")
            };
        }
    }
}
