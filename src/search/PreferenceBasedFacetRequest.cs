using System;
using System.Collections.Generic;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using databrowseDataContract;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Sets facet counts in a search request from the user's stored preferences.
    /// </summary>
    class PreferenceBasedFacetRequest
    {
        DM2ContentIndexingDataContract.CVSearchReq searchReq;
        string userGuid;
        public PreferenceBasedFacetRequest(DM2ContentIndexingDataContract.CVSearchReq searchReq, string userGuid)
        {
            this.searchReq = searchReq;
            this.userGuid = userGuid;
        }
        /// <summary>
        /// Initialize facet info list in the search request if null, or omitted in the request
        /// </summary>
        public void SetDefaultFacetRequest()
        {
            // Fails fast on a null request; a null facet container or list is created instead.
            if (searchReq == null)
            {
                throw new ArgumentException("Search request is null");
            }

            searchReq.facetRequests = searchReq.facetRequests ?? new FacetRequests();
            searchReq.facetRequests.facetRequest = searchReq.facetRequests.facetRequest ?? new List<FacetInfo>();

            var facetSettings = GetFacetSetting();
            if (searchReq.facetRequests.facetRequest.Count > 0)
            {
                foreach (var facetInfo in searchReq.facetRequests.facetRequest)
                {
                    // Facets the caller asked for keep their order; each gets its preference
                    // count, or 4 when no preference covers it.
                    var facetCount = 4; //If not found in preference,default facet count is 4
                    if (facetSettings.ContainsKey(facetInfo.name))
                    {
                        facetCount = facetSettings[facetInfo.name];
                        // Removing the matched key keeps the loop below from adding the same facet
                        // twice.
                        facetSettings.Remove(facetInfo.name); //remove the facet if exists in the request
                    }
                    facetInfo.count = facetCount;
                }
            }
            //Add remaining settings in the request, if not overrided
            foreach (KeyValuePair<string, int> keyValue in facetSettings)
            {
                searchReq.facetRequests.facetRequest.Add(CreateFacetInfo(keyValue.Key, keyValue.Value));
            }
        }

        /// <summary>
        /// Get the facet settings from the user preferences in the database
        /// </summary>
        /// <returns>Facet Names with count</returns>
        private Dictionary<string, int> GetFacetSetting()
        {
            // Which facets are offered depends on the first galaxy filter's application type,
            // FILE_SYSTEM when there is none.
            var facetInfoDictionary = new Dictionary<string, int>();
            var cvSearchType = CVSearchType.FILE_SYSTEM;
            if (searchReq.advSearchGrp != null && searchReq.advSearchGrp.galaxyFilter != null && searchReq.advSearchGrp.galaxyFilter.Count > 0)
            {
                cvSearchType = searchReq.advSearchGrp.galaxyFilter[0].applicationType;
            }

            // add plugin-based indices here
            facetInfoDictionary.Add("MODIFIEDTIME", FetchFacetCount(EDMUserPreference.FACET_DATE));
            facetInfoDictionary.Add("SIZEINKB", FetchFacetCount(EDMUserPreference.FACET_SIZE));
            facetInfoDictionary.Add("CLIENTID", FetchFacetCount(EDMUserPreference.FACET_CLIENT));
            // Email facets are left out for FILE_SYSTEM, extensions for notification searches, and
            // DATA_TYPE is added only for file system searches.
            if (cvSearchType != CVSearchType.NOTIFICATION_SEARCH)
                facetInfoDictionary.Add("EXT_NAME", FetchFacetCount(EDMUserPreference.FACET_FILTER));
            if (cvSearchType != CVSearchType.FILE_SYSTEM)
            { 
                 facetInfoDictionary.Add("EMAIL_FROM_STRING", FetchFacetCount(EDMUserPreference.FACET_SENDER));
                 facetInfoDictionary.Add("CUSTODIAN", FetchFacetCount(EDMUserPreference.FACET_CUSTODIANS));
                 facetInfoDictionary.Add("FOLDER_PATH", FetchFacetCount(EDMUserPreference.FACET_FOLDER_PATH));
                 facetInfoDictionary.Add("HAS_ATTACHMENT", FetchFacetCount());
            }
            if (cvSearchType == CVSearchType.FILE_SYSTEM)
                facetInfoDictionary.Add("DATA_TYPE", FetchFacetCount());

            return facetInfoDictionary;
        }

        /// <summary>
        /// Fetch facet count from the user preferences
        /// </summary>
        /// <param name="preferenceName">Preference name</param>
        /// <returns>Facet Count</returns>
        private int FetchFacetCount(EDMUserPreference? preferenceName = null)
        {
            // Without a preference name or user GUID the count stays 4.
            int facetCount = 4;   //Default facet count
            if (preferenceName != null && !string.IsNullOrEmpty(userGuid))
            {
                var preferenceValue = new UserPreferences().getPreference(userGuid, searchReq.mode.ToString(), preferenceName.ToString());
                // A missing or non-numeric preference leaves the count at 4.
                int parsedCount;
                if (int.TryParse(preferenceValue, out parsedCount))
                    facetCount = parsedCount;
            }
            return facetCount;
        }

        /// <summary>
        /// Create facet info instance with the specified parameters
        /// </summary>
        /// <param name="fieldName">name of the facet field</param>
        /// <param name="facetCount">number of facets</param>
        /// <returns></returns>
        protected FacetInfo CreateFacetInfo(string fieldName, int facetCount)
        {
            return new FacetInfo
            {
                name =  fieldName,
                count = facetCount
            };
        }
    }
}
