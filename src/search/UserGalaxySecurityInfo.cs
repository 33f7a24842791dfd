using System.Collections.Generic;
using System.Linq;
using DM2WebLib.CustomGen;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Holds one user's visible subclients, indexed by client and app type, and splits them into
    /// discovery case subclients and archived ones; all state is guarded by AccessKey.
    /// </summary>
    public class UserGalaxySecurityInfo
    {

        /// <summary>
        /// Read/Write lock for below set of data structures.
        /// Needed as multiple threads will try to access UserGalaxySecurityInfo object across queries.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim AccessKey = new System.Threading.ReaderWriterLockSlim();


        /// Map of ClientId and assigned AppTypeId 
        private Dictionary<int, HashSet<int>> clientAppTypeMap;

        /// Map of [ClientId-AppTypeId] and assigned subclients
        private Dictionary<string, HashSet<int>> appTypeSubClientMap;

        /// List of subclients visible for this user 
        /// This includes subclients from archived cases and discovery sets.
        private List<int> subClientSet;

        /// Set of Discovery module subclients 
        private HashSet<int> caseSubclients;

        /// Subclients from archived cases. 
        /// This is a lazy filled set. 
        protected HashSet<int> archivedSubclients;

        /*
         * Constructor
         * Instantiates internal attributes 
         */
        public UserGalaxySecurityInfo()
        {
            // The collections are created once here and never reassigned, so readers may assume
            // they are non-null.
            clientAppTypeMap = new Dictionary<int, HashSet<int>>();
            appTypeSubClientMap = new Dictionary<string, HashSet<int>>();
            subClientSet = new List<int>();
            caseSubclients = new HashSet<int>();
        }

        /// <summary>
        /// Accessor for client map / Not used for Compliance
        /// </summary>
        public Dictionary<int, HashSet<int>> ClientToAppTypeMap { get { return clientAppTypeMap; } }

        /// <summary>
        /// Accessor for AppTypeToSubclient map; / Not used for Compliance
        /// </summary>
        public Dictionary<string, HashSet<int>> APPTypeToSubClientsMap { get { return appTypeSubClientMap; } }

        /// <summary> Return all subclients for this user</summary>
        public List<int> GetAllSubClients()
        {
            using (DM2WebLib.DM2Cache.ReadWriterLockMgr rwLock = new DM2WebLib.DM2Cache.ReadWriterLockMgr(AccessKey))
            {
                rwLock.ReadLock();
                // A copy is returned so callers can iterate after the read lock is released
                // without racing AddAppTypeAndSubClient.
                return new List<int>(subClientSet);
            }
        }

        /// <summary> Has No access to any client</summary>
        public bool HasNoAccess
        {
            get
            {
                using (DM2WebLib.DM2Cache.ReadWriterLockMgr rwLock = new DM2WebLib.DM2Cache.ReadWriterLockMgr(AccessKey))
                {
                    rwLock.ReadLock();
                    // subClientSet is a List and may hold duplicates if the same subclient is
                    // added twice, but that never changes this empty check.
                    return (subClientSet == null || subClientSet.Count == 0);
                }
            }

        }
        /// <summary>
        /// Given desired list of subclients..
        /// Function returns the intersection of the passed and allowed subclients for the user
        /// </summary>
        /// <param name="InputSubClients"> input subclient list</param>
        /// <returns></returns>
        public List<int> GetAllowedSubClients(List<int> InputSubClients)
        {
            List<int> allowedSubClients = null;
            using (DM2WebLib.DM2Cache.ReadWriterLockMgr rwLock = new DM2WebLib.DM2Cache.ReadWriterLockMgr(AccessKey))
            {
                rwLock.ReadLock();
                // A null input gives null, not an empty list, so callers must tell "nothing asked"
                // from "nothing allowed"; the result keeps input order and drops duplicates.
                allowedSubClients = InputSubClients?.Intersect(subClientSet)?.ToList();
            }
            return allowedSubClients;
        }

        /// <summary>
        /// Given an appType, returns a list of subclients which it is tagged to. 
        /// This is used in Indexing A subclient is tagged to a single appType though it supports multiple
        /// </summary>
        /// <param name="appType">Input App Type</param>
        /// <returns></returns>
        public List<int> GetAppSubclients(int appType)
        {
            List<int> results = new List<int>();
            using (DM2WebLib.DM2Cache.ReadWriterLockMgr rwLock = new DM2WebLib.DM2Cache.ReadWriterLockMgr(AccessKey))
            {
                rwLock.ReadLock();
                // A client matches when any of its app types equals appType; the composite key
                // below is then built from that same pair.
                var applicableClients = clientAppTypeMap.Where(v => v.Value.Contains(appType)).Select(p => p.Key);
                foreach (int c in applicableClients)
                {
                    // The key must match the format in AddAppTypeAndSubClient exactly, e.g. client
                    // 7 and app type 33 give "7_33", or the indexer throws KeyNotFoundException.
                    string key = string.Format("{0}_{1}", c, appType);
                    // A subclient registered under several clients for this app type appears once
                    // per client here.
                    results.AddSafeRange(appTypeSubClientMap[key]);
                }

            }
            return results;
        }


        /// <summary>
        /// Given a list of appTypes, and desired subclient list of what a user wants to search data from.. 
        /// Function returns intersection of the subclients visible to user.. 
        /// </summary>
        /// <param name="appType"> Input appType </param>
        /// <param name="InputSubclients"> Input list of subclients</param>
        /// <returns> Subclients belong to apptype specified and in input list of subclients</returns>
        public List<int> GetAllowedAppSubclients(int appType, List<int> InputSubclients)
        {
            // The app list is fetched before the null check, so a null input still takes the read
            // lock once.
            List<int> mappedSubClients = GetAppSubclients(appType) ?? new List<int>();
            // Null input gives null, matching GetAllowedSubClients.
            if (InputSubclients == null) { return null; }
            var allowedClients = InputSubclients.Intersect(mappedSubClients);
            return allowedClients?.ToList();
        }

        /// <summary>
        /// Given the appTypes, and compliance search mode..
        /// This function returns a list of subclients which satisfy all conditions
        /// </summary>
        /// <param name="caseMode"> Compliance search mode</param>
        /// <param name="appTypes"> appTypes of content to be found</param>
        /// <returns></returns>
        public List<int> GetSubclientsForSearchMode(DM2ContentIndexingMsg.ComplianceSearchMode caseMode, List<int> appTypes = null)
        {
            List<int> subclients = new List<int>();
            List<int> finalList = new List<int>();
            using (DM2WebLib.DM2Cache.ReadWriterLockMgr rwLock = new DM2WebLib.DM2Cache.ReadWriterLockMgr(AccessKey))
            {
                rwLock.ReadLock();
                if (caseMode.IsSet(DM2ContentIndexingMsg.ComplianceSearchMode.ARCHIVE_ONLY))
                {
                    // The archived set is built lazily as all visible subclients minus case
                    // subclients, e.g. {1,2,3} minus {2} gives {1,3}; it is assigned while only
                    // the read lock is held, so two readers may both compute and store it.
                    archivedSubclients ??= subClientSet.Except(caseSubclients).ToHashSet();
                    // With both mode flags set, the archived and case lists are concatenated.
                    subclients.AddSafeRange(archivedSubclients);
                }


                if (caseMode.IsSet(DM2ContentIndexingMsg.ComplianceSearchMode.CASE_ONLY))
                {
                    // CaseSubClients is read inside the lock; its getter takes no lock of its own.
                    subclients.AddSafeRange(CaseSubClients);
                }
            }            
            // Each app type is filtered in turn, so a subclient tagged under several requested app
            // types can appear more than once in the result.
            if (appTypes?.Count > 0)
            {
                appTypes.ForEach((at) =>
                {
                    finalList.AddSafeRange(GetAllowedAppSubclients(at, subclients));
                });
            }
            else
            {
                // With no app types, the list is still intersected with the visible set, which
                // also removes duplicates.
                finalList = GetAllowedSubClients(subclients);
            }
            return finalList;
        }

        /// <summary>
        /// Get Cloned case subclients ;
        /// </summary>
        public List<int> CaseSubClients
        {
            get
            {
                // The returned list is a snapshot; changing it does not touch caseSubclients.
                return caseSubclients?.ToList() ?? new List<int>();
            }
        }


        /// <summary>
        /// Given clientId, appTypeId, subClientId, and caseClient flag.. This function maps these to
        /// internal datastructures
        /// </summary>
        /// <param name="clientId">ClientId</param>
        /// <param name="appTypeId"> AppTypeId</param>
        /// <param name="subClientId"> SubClientId</param>
        /// <param name="caseClient"> Is discovery module subclient ? </param>
        public void AddAppTypeAndSubClient(int clientId, int appTypeId, int subClientId, bool caseClient)
        {

            // Missing map entries are created inside the write lock, so concurrent adds for the
            // same client never create two sets.
            HashSet<int> clients = null;
            HashSet<int> subClients = null;
            using (DM2WebLib.DM2Cache.ReadWriterLockMgr rwLock = new DM2WebLib.DM2Cache.ReadWriterLockMgr(AccessKey))
            {
                rwLock.WriteLock();
                if (clientAppTypeMap.ContainsKey(clientId))
                {
                    clients = clientAppTypeMap[clientId];
                }
                else
                {
                    clients = new HashSet<int>();
                    clientAppTypeMap[clientId]= clients;
                }

                // This key format must stay identical to the one read in GetAppSubclients.
                string key = string.Format("{0}_{1}", clientId, appTypeId);
                if (appTypeSubClientMap.ContainsKey(key))
                {
                    subClients = appTypeSubClientMap[key];
                }
                else
                {
                    subClients = new HashSet<int>();
                    appTypeSubClientMap[key]=subClients;

                }
                clients.Add(appTypeId);
                subClients.Add(subClientId);
                // subClientSet is a List, so repeated adds of the same subclient store duplicates.
                subClientSet.Add(subClientId);
                if (caseClient)
                {
                    caseSubclients.Add(subClientId);
                }
                else
                {
                    // The archived set is updated only once it exists; before that, the lazy build
                    // in GetSubclientsForSearchMode picks up new entries.
                    if(archivedSubclients != null)
                        archivedSubclients.Add(subClientId);
                }
            }
        }


    }
}
