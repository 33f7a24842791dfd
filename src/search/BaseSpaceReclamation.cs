using System;
using System.Collections.Generic;
using DM2WebLib.Utils;
using com.pelvevel.biz.common;
using DM2ContentIndexingMsg;
using DM2WebDB;
using IndexingMsg;
using databrowseMsg;
using System.Linq;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Base for space reclamation. It pages archive-file statistics out of the central index into
    /// the IdxArchFile table, then runs the database step on that table. Subclasses supply the
    /// logger name and the search criteria.
    /// </summary>
    public abstract class BaseSpaceReclamation
    {   
        /*
         * @private
         * Maintains the map of subclient to corresponding CentralIndexSearchCriteria
         */
        private Dictionary<int, CentralIndexSearchCriteria> criteria = new Dictionary<int, CentralIndexSearchCriteria>();
        /*
         * @protected
         * Stores the commcell number from index. This is used when aggregating mailbox and archive counts to mailbox
         */
        protected uint commcellNoFromIndex = 0;
        protected BaseSpaceReclamation() { }
        /*
         * @public static
         * Creates an instance based on appType. Only Exchange is implemented. Will throw exception for non implemented ones
         * 
         * @return A BaseSpaceReclamation object that can be used for space reclamation operations
         * @param[in]  spaceReclamationReq The request holding the appType of the subclient for which space reclamation is requested
         */
        public static BaseSpaceReclamation Create(StartSpaceReclamationReq spaceReclamationReq)
        {
            BaseSpaceReclamation spaceReclamationObj = null;

            // Only appType 137 maps to a concrete class. Any other value throws, so this never
            // returns null.
            if (spaceReclamationReq.appType == 137)
            {
                spaceReclamationObj = new ExchangeSpaceReclamation();
            }
            else
            {
                throw new Exception(string.Format("Unsupported appType [{0}] passed for Index stats population request.",
                            spaceReclamationReq.appType));
            }
            return spaceReclamationObj;
        }
        /*
         * @protected
         * Virtual property that should be overriden in the derived class to return the applicable logger app name
         * Used by all the BaseSpaceReclamationMethods to print the logging
         */
        protected virtual string LoggerAppName { get => null; }
        /*
         * @protected
         * Virtual property used by all the BaseSpaceReclamationMethods to print the logging
         * Partner classes can override LoggerAppName property to use different logger
         */
        protected virtual DM2WebLib.EvDebugDM2Wrapper Logger { get => LogUtil.getLogger(LoggerAppName); }
        /*
         * @public
         * Virtual method that starts the space reclamation process
         * 
         * @param[in]  spaceReclamationReq The various fields for space reclamation operation
         */
        public virtual void StartSpaceReclamation(StartSpaceReclamationReq spaceReclamationReq)
        {
            string sLogntryPt = String.Format("BaseSpaceReclamation:StartSpaceReclamation IndexserverclientId:[{0}] ", spaceReclamationReq.indexServerClientId) +
                                String.Format("AppType:[{0}] Subclient:[{1}]", spaceReclamationReq.appType, spaceReclamationReq.subclientId);

            // Failures are logged here and rethrown unchanged, so the caller still sees them.
            try
            {
                Logger.DebugLvl(sLogntryPt, 1, "Starting space reclamation");

                // Populate must finish before Process, because the stored procedure works on the
                // table that populate builds. If populate throws, processing never runs.
                PopulateSubclientIdxArchFile(spaceReclamationReq.indexServerClientId, spaceReclamationReq.appType, spaceReclamationReq.subclientId);

                ProcessSubclientIdxArchFile(spaceReclamationReq.subclientId);

                Logger.DebugLvl(sLogntryPt, 1, "Space reclamation completed successfully");
            }
            catch (Exception ex)
            {
                Logger.logException(sLogntryPt, ex);
                Logger.DebugLvl(sLogntryPt, 1, "Space reclamation failed with exception [" + ex.Message + "]");
                throw;
            }
        }
        /*
         * @protected virtual
         * Virtual Method that Invokes Stored Procedure to process all the ArchiveFiles in IdxArchFile
         * 
         * @param[in]  subclientId The subclient Id whose IdxArchFile needs to be processed
         */
        protected virtual void ProcessSubclientIdxArchFile(int subclientId)
        {
            string sLogEntryPt = String.Format("BaseSpaceReclamation:ProcessSubclientIdxArchFile SubClient:[{0}]", subclientId);

            using (TimerLog timerLog = new TimerLog(Logger, sLogEntryPt, 1, "Processing IdxArchFile "))
            {
                /* Call SP to process the built IdxArchFile table */
                dmArchiveFile.IdxArchiveFileProcessResp resp = new dmArchiveFile().ProcessIdxArchFile(subclientId);

                // A null response and a nonzero error code are both treated as failure.
                if (resp == null || resp.errorCode != 0)
                {
                    throw new Exception(string.Format("Subclient: [{0}] DB Failure - Failed to ProcessIdxArchFile ErrorCode:[{1}] ErrorMessage:[{2}]",
                                subclientId, resp?.errorCode, resp?.errorMessage));
                }

                Logger.DebugLvl(sLogEntryPt, 1, String.Format("Subclient:[{0}] ReadyToIndexDelete:[{1}] ReadyToSynthesis:[{2}] ReadyToPrune:[{3}]",
                                                                subclientId, resp.readyToIndexDeleteCount,
                                                                resp.readyToSynthesisCount, resp.readyToPruneCount));
            }
        }
        /*
         * @protected
         * Virtual method for building and populating IdxArchiveFile stats table
         * This will invoke the central index query to get list of Archive files and other stats present in index and 
         * will then invoke form DB to build the IdxArchiveFile table.
         * @param[in]  indexserverclientId The clientId of the index server serving this subclient
         * @param[in]  subclientId The subclient Id for which the space reclamation is requested
         */
        protected virtual void PopulateSubclientIdxArchFile(Int64 indexserverclientId, ulong appType, int subclientId)
        {
            string sLogEntryPt = String.Format("BaseSpaceReclamation:PopulateSubclientIdxArchFile SubClient: [{0}] ", subclientId);
            CVSearchResp archiveFileSearchResp = null;
            int totalArchFileCount = 0;

            using (TimerLog timerLog = new TimerLog(Logger, sLogEntryPt, 1, "Building IdxArchFile "))
            {
                int archFileOffset = 0;
                /* Fixed COunt to set at second facet level. ArchiFile has 1:M relation to data so second level facet should be same size  as archives*/
                int archFileSize = 10;
                int batchCount = 0;
                

                /*
                    Collect Last played back up job for the subclient, if cannot be obtained this subclient should be skipped 
                    as it will lead to corruption in data collected by default_backup which is FULL.  
                 */
                dmArchiveFile.IdxArchiveFileInsertResp archiveInsertResp = null;

                // A job id of 0 or less means "not found". GetLastPlayedJobId also returns 0 when
                // its lookup throws, so a failed lookup aborts the run here as well.
                long lastPlayedBackUpJobId = GetLastPlayedJobId(subclientId);

                if (lastPlayedBackUpJobId <= 0)
                {
                    Logger.DebugLvl(sLogEntryPt, 1, String.Format("Last played job information cannot be found. Hence Index query and DB population is skipped for this subclient. "));
                    throw new Exception(string.Format("Last played job information cannot be found for subclient: [{0}]", subclientId));
                }

                IdxArchiveFileInfoList archList;

                do
                {
                    Logger.DebugLvl(sLogEntryPt, 5, string.Format("Querying ArchiveFile information with offset [{0}] and size [{1}]",
                                        archFileOffset, archFileSize));

                    archList = new IdxArchiveFileInfoList();
                    archList.subclientId = subclientId;
                    // Only the first page is flagged firstCall. PopulateDB calls the database for
                    // that page even when it is empty.
                    archList.firstCall = (archFileOffset == 0 ? true : false);

                    archiveFileSearchResp = QueryIdxArchFileStats(subclientId, archFileOffset, archFileSize, lastPlayedBackUpJobId);

                    archList.archiveFileInfo = BuildArchListFromSearchResp(archiveFileSearchResp);

                    if (archList.archiveFileInfo != null)
                    {
                        totalArchFileCount += archList.archiveFileInfo.Count;
                    }
                    Logger.DebugLvl(sLogEntryPt, 10, String.Concat("Populating DB with ArchFile List :[" + DM2WebLib.XMLHelper.encode(archList) + "]"));

                    archiveInsertResp = PopulateDB(archList);

                    if (archiveInsertResp == null || archiveInsertResp.errorCode != 0)
                    {
                        throw new Exception(string.Format("Exception in populating DB with indexing archive file info. ErrorCode:[{0}] ErrorMessage:[{1}]",
                                                archiveInsertResp?.errorCode, archiveInsertResp?.errorMessage));
                    }

                    // A short page ends the paging; for example, 7 files returned for a size of
                    // 10. When the total is an exact multiple of 10, the next query returns 0
                    // files, and 0 < 10 ends it. A null list compares as false here, so only the
                    // while condition can stop the loop in that case.
                    if (archList?.archiveFileInfo?.Count < archFileSize)
                    {
                        /* We have reached the end. number of ArchiveFiles indexed less than requested count. Hence no need to query for any additional set */
                        Logger.DebugLvl(sLogEntryPt, 5, string.Format("Processing completed as received archive file count [{0}] is less than requested size [{1}] for offset [{2}]",
                                                            archList?.archiveFileInfo?.Count, archFileSize, archFileOffset));
                        break;
                    }

                    /* Update the offset for next range for archive files */
                    archFileOffset += archFileSize;

                    // This logs only when the running total is a multiple of 100, which with pages
                    // of 10 means after every tenth full page. batchCount counts these log lines,
                    // not pages.
                    if (totalArchFileCount % 100 == 0)
                    {
                        Logger.DebugLvl(sLogEntryPt, 2, string.Format("After Batch [{0}]: Total Archive files processed from Index : [{1}]", ++batchCount,
                                            totalArchFileCount));
                    }

                } while (archiveFileSearchResp?.proccessingInfo?.totalHits > 0 && archiveFileSearchResp?.facetResults?.facetResult?.Count > 0);

                // The CSDb/index comparison counts come from the last insert response only.
                Logger.DebugLvl(sLogEntryPt, 1, String.Concat(string.Format("Total Archive files processed from Index : [{0}] \n", totalArchFileCount),
                                    string.Format("Total Archive Files present only in CSDb : [{0}] \n", archiveInsertResp?.csdbOnlyAFileCount),
                                    string.Format("Total Archive Files present only in index: [{0}] \n", archiveInsertResp?.indexOnlyAFileCount),
                                    string.Format("Total Archive Files present in both CSDb and Index: [{0}]", archiveInsertResp?.csdbAndIndexAFileCount)));
            }
        }

        /* 
         * @protected
         * Virtual Method to build IdxArchiveFileInfo List using search response stats
         * 
         * @param[in] searchResp CVSearchResp object that was returned from QueryIdxArchFileStats call
         */
        protected virtual List<IdxArchiveFileIndexInfo> BuildArchListFromSearchResp(CVSearchResp searchResp)
        {
            // Keyed by archive file id. If the same id appears twice in one response, Add throws;
            // the exception is logged and rethrown below.
            Dictionary<uint, IdxArchiveFileIndexInfo> archStatsMap = new Dictionary<uint, IdxArchiveFileIndexInfo>();

            try
            {
                // The commcell number is read once per instance, from the first response, and
                // reused for every later page.
                if (commcellNoFromIndex == 0)
                {
                    int commcellNoIndex = searchResp?.facetResults?.facetResult?.FindIndex(fr => { return fr.name == "COMMCELLNO"; }) ?? -1;

                    if (commcellNoIndex >= 0)
                    {
                        FacetInfo fr = searchResp.facetResults.facetResult[commcellNoIndex];
                        
                        // More than one commcell value aborts the run. Exactly one value is
                        // parsed.
                        if (fr.stringParameter?.Count > 1)
                        {
                            throw new Exception("Multiple commcell number found in index. Aborting the operation as this is not expected");
                        }
                        commcellNoFromIndex = Convert.ToUInt32(fr.stringParameter[0].name);
                    }

                    // This also throws when the first response has no COMMCELLNO facet at all.
                    if (commcellNoFromIndex <= 0)
                    {
                        throw new Exception("Commcell no cannot be found in index. Aborting the operation");
                    }
                }

                int afileIdIdx = searchResp?.facetResults?.facetResult?.FindIndex(fr => { return fr.name == "AFILEID"; }) ?? -1;

                /* First Level facet is Archive file so all records should be under just one parameter */
                if (afileIdIdx >= 0)
                {
                    searchResp.facetResults.facetResult[afileIdIdx]?.stringParameter?.ForEach(sp =>
                   {
                       uint afileId = Convert.ToUInt32(sp.name);

                       IdxArchiveFileIndexInfo archInfo = new IdxArchiveFileIndexInfo()
                       {
                           afileId = afileId,
                           totalItemsCount = Convert.ToUInt32(sp.count),
                           commcellNo = commcellNoFromIndex
                       };

                       // The IS_VISIBLE subfacet splits the item count: "true" goes to valid,
                       // "false" goes to masked. When the subfacet is absent, both keep their
                       // defaults.
                       int isvisibleIndex = sp.subFacets?.FindIndex(sf => { return sf.name == "IS_VISIBLE"; }) ?? -1;

                       if (isvisibleIndex >= 0)
                       {
                           sp.subFacets[isvisibleIndex]?.stringParameter?.ForEach(visibleparam =>
                          {
                              if (Convert.ToBoolean(visibleparam.name))
                              {
                                  archInfo.validItemsCount = Convert.ToUInt32(visibleparam.count);
                              }
                              else
                              {
                                  archInfo.maskedItemsCount = Convert.ToUInt32(visibleparam.count);
                              }
                          });
                       }

                       archStatsMap.Add(afileId, archInfo);

                   });
                }

                // The largest AFILEOFFSET per archive file comes from stats grouped by AFILEID.
                // Ids that are missing from the facet list are only logged.
                int afileOffsetStatsIndex = searchResp?.facetResults?.statsResult?.FindIndex(sf => { return sf.statsField == "AFILEOFFSET"; }) ?? -1;

                if (afileOffsetStatsIndex >= 0)
                {
                    int afileIdGroupIndex = searchResp.facetResults.statsResult[afileOffsetStatsIndex].statsGroup?.FindIndex(sg => { return sg.groupName == "AFILEID"; }) ?? -1;

                    if (afileIdGroupIndex >= 0)
                    {
                        searchResp.facetResults.statsResult[afileOffsetStatsIndex].statsGroup[afileIdGroupIndex]?.groupItem?.ForEach(grp =>
                        {
                            uint afileId = Convert.ToUInt32(grp.groupItemName);

                            if (archStatsMap.ContainsKey(afileId))
                            {
                                archStatsMap[afileId].maxAfileOffset = Convert.ToUInt32(grp.statistics.max);
                            }
                            else
                            {
                                Logger.DebugLvl("BaseSpaceReclamation:BuildArchListFromSearchResp", 1, string.Format("The MaxArchiveFileOffset information cannot be populated for ArchiveFile :[{0}] since the archive file information is missing from facet results",
                                            afileId));
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole response is logged for diagnosis before the exception is rethrown.
                Logger.logException("BaseSpaceReclamation:BuildArchListFromSearchResp", ex);
                Logger.DebugLvl("BaseSpaceReclamation:BuildArchListFromSearchResp", 1, "Exception in processing searchResp [" + DM2WebLib.XMLHelper.encode(searchResp) + "]");
                throw;
            }

            return archStatsMap.Values.ToList<IdxArchiveFileIndexInfo>();
        }
        /* 
         * @protected
         * Helper method to reuse the CentralIndexSearchCriteria object
         * 
         * @param[in] subclient subclient Id for which the criteria need to be built
         */
        protected CentralIndexSearchCriteria Criteria(int subclient)
        {
            // Criteria are cached per subclient for the lifetime of this object. The index server
            // is looked up only on first use.
            if (!criteria.ContainsKey(subclient))
            {
                criteria[subclient] = CreateCriteria(subclient, SearchImpl.GetIndexServer(subclient, null));
            }

            return criteria[subclient];
        }

        /*
         * @protected Abstract methods 
         * Abstract methods that needs to provide appropriate CentralIndexSearchCriteria for their partner classes
         *
         * @return CentralIndexSearchCriteria object that should be appropriate given the appType of the Search Request
         * @param[in]  subclientId The id of the subclient for which the criteria is requested
         * @param[in]  servers List of CIServer objects to which this search request should be sent
         */
        protected abstract CentralIndexSearchCriteria CreateCriteria(int subclient, List<CIServer> servers);

        /*
         * @protected virtual
         * Virtual Method for Querying the central index. This calls the Search API to query for ArchiveFile count and related information.
         *
         * @return CVSearchResp object that should have search results and other stats and will be used later to prepare the list used to populate IdxArchiveFile
         * @param[in]  subclient The id of the subclient for which the criteria is requested
           @param[in]  offset Result offset for search request
           @param[in]  size Page Size for search request
           @param[in]  jobId The job Id for which the search should be limited. This could result in morecallouts
         */
        protected virtual CVSearchResp QueryIdxArchFileStats(int subclient, int offset, int size, long jobId)
        {
            return Criteria(subclient).GetArchiveFileFacetInfo(offset, size, jobId);
        }
        /*
         * @protected virtual
         * Virtual Method to populate DB with IdxArchiveFileInfo List using IdxArchiveFileInfo class instance
         * 
         * @param[in] archList IdxArchiveFileInfo object containing list of ArchiveFiles built from Index and other needed info
         */
        protected virtual dmArchiveFile.IdxArchiveFileInsertResp PopulateDB(IdxArchiveFileInfoList archList)
        {
            dmArchiveFile.IdxArchiveFileInsertResp archInsertResp = new dmArchiveFile.IdxArchiveFileInsertResp();

            // Later pages that are empty skip the database call and return a newly constructed
            // response.
            if (archList?.archiveFileInfo?.Count > 0 || archList.firstCall == true)
            {
                using (TimerLog timerLog = new TimerLog(Logger, string.Format("BaseSpaceReclamation:PopulateDB: SubClient: [{0}]", archList.subclientId), 2, string.Format("Populating DB for [{0}]",
                                archList?.archiveFileInfo?.Count)))
                {
                    archInsertResp = new dmArchiveFile().BuildIdxArchFile(archList);
                }
            }

            return archInsertResp;
        }
        /*
         * @protected
         * Utility method to call the Search API and collect the last played backup job for the given subclient
         * 
         * @param[in] subclientId The subcleint Id for which the backup job information is being fetched
         */
        protected long GetLastPlayedJobId(int subclientId)
        {
            // Any exception is logged and yields 0, which the caller treats as "no last played
            // job".
            long unAppliedJobId = 0;

            try
            {
                unAppliedJobId = Criteria(subclientId).GetLastPlayedJobId();
            }
            catch(Exception ex)
            {
                Logger.logException("GetLastPlayedJobId", ex);
            }
            return unAppliedJobId;
        }
    }
}
