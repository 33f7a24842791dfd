/*
 * Carries one eDiscovery action request whose kind is given by operation, with every input as a
 * public field: numeric ids and counts, text arguments such as search, destination, credentials
 * and timestamps, boolean switches, and lists of risk types to ignore, approvers and users.
 * parentBackupSetId, parentClientId, timestampCreated and timestampModified are strings, so they
 * travel as text rather than numbers.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class EDiscoveryActionReq
    {
        public EDiscoveryOperation operation;
        public int handlerId;
        public int subClientId;
        public int filesCount;
        public int fedViewId;
        public int numOfYearsRemain;
        public int numOfMonthsRemain;
        public int numOfDaysRemain;
        public string files;
        public string searchRequest;
        public string searchName;
        public string srchHandle;
        public string options;
        public string appName;
        public string newDestination;
        public string username;
        public string password;
        public string storagePolicy;
        public string subClientName;
        public string proxyClient;
        public string refPath;
        public string parentRefPath;
        public string parentBackupSetId;
        public string parentClientId;
        public string timestampCreated;
        public string timestampModified;
        public string archiveStatus;
        public string archivingTriggeringMode;
        public string archivingTriggeringTimeRange;
        public string targetDomainTenant;
        public string ignoreConflictCategoryTag;
        public string folderAccessTime;
        public bool isBulkOperation;
        public bool waitUntilComplete;
        public bool deleteFilePostBackup;
        public bool deleteFromBackup;
        public bool ignoreAllRisks;
        public bool restoreToTarget;
        public bool restoreOnly;
        public bool liveBrowseEnabled;
        public List<EDiscoveryRiskType> ignoreRiskTypeList;
        public List<string> approvers;
        public List<string> userList;
        /// <summary>
        /// XmlSerializer skips archiveProperties, so it is neither written nor read when the
        /// request goes through XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ArchivePropertyMap archiveProperties;
    }
}
