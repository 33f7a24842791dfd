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
    }
}
