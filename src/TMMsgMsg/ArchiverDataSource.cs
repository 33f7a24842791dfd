/*
 * Describes a data source to archive: its client and access node, subclient, operating system, ACL
 * collection setting, folder paths and a user to impersonate.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class ArchiverDataSource
    {
        public string description;
        public CvEntitiesMsg.ClientEntity client, accessNode;
        public CvEntitiesMsg.GenericEntity subclientInfo;
        public AppMsg.OSType osType;
        public CollectInfo ACLInfo;
        public List<AppMsg.SubClientContents> folderPaths;
        public UserPassword impersonateUser;
    }
}
