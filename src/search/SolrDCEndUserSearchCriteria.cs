/*
 * Builds download-centre criteria for an end user. A package is visible when the user or one of
 * their groups is in VISIBLE_TO, or its category or subcategory has open access, and the user is
 * not in NOT_VISIBLE_TO and the current time lies in its validity window. Early preview matches
 * listed early-preview users for packages whose validity has not started. The user and group GUIDs
 * are resolved once and shared by both builders, and the open-access entities loaded while
 * building visibility are reused by processResponse to flag returned packages. Only approved
 * packages are searched.
 */
using System;
using System.Collections.Generic;
using AppMsg;
using DM2WebLib;
using Pelvevel;
using Pelvevel.Utils;
using datasearch.common;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebDB.DownloadCenter;
using System.Linq;
using DCEntityType = AppDataContract.DCEntityType;
using DCLookupEntity = AppDataContract.DCLookupEntity;

namespace com.pelvevel.biz.search
{
    internal class SolrDCEndUserSearchCriteria : SolrDCBaseSearchCriteria
    {
        /// <summary>
        /// Holds the same GUIDs as listUserAndGroupGUIDs, each wrapped in double quotes for use as
        /// query values.
        /// </summary>
        List<string> listFormattedUserAndGroupGUIDs;
        List<string> listUserAndGroupGUIDs;
        /// <summary>
        /// Set only after a successful lookup, so both criteria builders share one lookup. A failed
        /// lookup, or one skipped for missing user information, is retried on the next call.
        /// </summary>
        bool groupGuidsExtracted;
        /// <summary>
        /// Loaded only in BuildDownloadCentreVisibilityCriteria. It stays null when only
        /// early-preview packages are requested, and processResponse then flags no open-access
        /// packages.
        /// </summary>
        List<DCLookupEntity> openAccessEntities;

        protected override string BuildDownloadCentreVisibilityCriteria()
        {
            if (!groupGuidsExtracted)
            {
                PopulateUserAndGroupGuids();
            }
            // If the lookup failed or was skipped, the quoted list is empty, so these clauses are
            // built from no values.
            string qVisibleToCriteria = QueryLayer.BuildQuery("VISIBLE_TO", listFormattedUserAndGroupGUIDs, QueryOperator.OR);
            string qNotVisibleToCriteria = QueryLayer.BuildQuery("NOT_VISIBLE_TO", listFormattedUserAndGroupGUIDs, QueryOperator.NOT);
            // The same current UTC time bounds both ranges: VALID_FROM up to now and VALID_TO from
            // now on, so only packages inside their validity window match.
            string currentTime = GetFormattedTime(Helpers.DateTimeToUnixTimeAsString(DateTime.UtcNow), false);
            string qValidFromCriteria = QueryLayer.BuildRangeQuery("VALID_FROM", null, currentTime);
            string qValidToCriteria = QueryLayer.BuildRangeQuery("VALID_TO", currentTime, null);
            openAccessEntities = new dbDCOpenAccess().GetEntities();
            List<string> listVisibility = new List<string>();
            List<string> listVisibilityCriteria = new List<string>();
            listVisibilityCriteria.Add(qVisibleToCriteria);
            // Open-access categories and subcategories widen the VISIBLE_TO clause with OR. Every
            // loaded entity of type CATEGORY or SUBCATEGORY is used here.
            if (openAccessEntities != null && openAccessEntities.Count > 0)
            {
                // Extract open access enabled categories
                List<string> listCategoryIds = openAccessEntities.Where(dce => dce.entityType == DCEntityType.CATEGORY)
                                                       .Select(dce => dce.id.ToString()).ToList();

                // Extract open access enabled subcategories
                List<string> listSubCategoryIds = openAccessEntities.Where(dce => dce.entityType == DCEntityType.SUBCATEGORY)
                                                            .Select(dce => dce.id.ToString()).ToList();

                if (listCategoryIds.Count > 0)
                {
                    listVisibilityCriteria.Add(QueryLayer.BuildQuery("CATEGORYID", listCategoryIds, QueryOperator.OR));
                }
                if (listSubCategoryIds.Count > 0)
                {
                    listVisibilityCriteria.Add(QueryLayer.BuildQuery("SUBCATEGORYID", listSubCategoryIds, QueryOperator.OR));
                }
            }

            // The result is (VISIBLE_TO OR CATEGORYID OR SUBCATEGORYID), ANDed with the
            // NOT_VISIBLE_TO exclusion and both validity ranges.
            string qVisibilityCriteria = QueryLayer.BuildQuery(listVisibilityCriteria, QueryOperator.OR);
            listVisibility.Add(qVisibilityCriteria);
            listVisibility.Add(qNotVisibleToCriteria);
            listVisibility.Add(qValidFromCriteria);
            listVisibility.Add(qValidToCriteria);
            return QueryLayer.BuildQuery(listVisibility, QueryOperator.AND);
        }

        protected override string BuildDownloadCentreEarlyPreviewCriteria()
        {
            if (!groupGuidsExtracted)
            {
                PopulateUserAndGroupGuids();
            }
            string qEarlyPreviewUserCriteria = QueryLayer.BuildQuery("EARLY_PREVIEW_USERS", listFormattedUserAndGroupGUIDs, QueryOperator.OR);
            string qNotVisibleToCriteria2 = QueryLayer.BuildQuery("NOT_VISIBLE_TO", listFormattedUserAndGroupGUIDs, QueryOperator.NOT);
            List<string> listEarlyPreviewCriteria = new List<string>();
            listEarlyPreviewCriteria.Add(qEarlyPreviewUserCriteria);
            listEarlyPreviewCriteria.Add(qNotVisibleToCriteria2);
            string currentTime2 = GetFormattedTime(Helpers.DateTimeToUnixTimeAsString(DateTime.UtcNow), false);
            // Unlike the visibility criteria, VALID_FROM must lie from now on, so only packages
            // whose validity has not started yet match as early preview.
            string qValidFromCriteria2 = QueryLayer.BuildRangeQuery("VALID_FROM", currentTime2, null);
            listEarlyPreviewCriteria.Add(qValidFromCriteria2);
            return QueryLayer.BuildQuery(listEarlyPreviewCriteria, QueryOperator.AND);
        }

        /// <summary>
        /// Collects the user's own GUID first, then the semicolon-separated groups from dmSecurity.
        /// When the authentication type is still WINDOWS_DOMAIN after that call, the AD GUIDs are
        /// added too. Duplicates are not removed. Both lists are reset at the start, so if an
        /// exception occurs the raw list may be partly filled while the quoted list stays empty.
        /// </summary>
        private void PopulateUserAndGroupGuids()
        {
            listUserAndGroupGUIDs = new List<string>();
            listFormattedUserAndGroupGUIDs = new List<string>();
            int authTypeInInt = (int)Constants.AuthenticationType.WINDOWS_DOMAIN;

            try
            {
                if (searchRequest != null && searchRequest.userInformation != null && !String.IsNullOrWhiteSpace(searchRequest.userInformation.userGuid))
                {
                    dmSecurity dmsecurity = new dmSecurity();
                    // authTypeInInt is passed by reference, starting at WINDOWS_DOMAIN, and the
                    // value it holds afterwards decides whether AD GUIDs are added below.
                    string upGuidList = dmsecurity.getGroupsForUserAndServiceType(searchRequest.userInformation.userGuid, ref authTypeInInt);

                    // add the current user's GUID to user and group GUIDs list.
                    listUserAndGroupGUIDs.Add(searchRequest.userInformation.userGuid);

                    if (!String.IsNullOrEmpty(upGuidList))
                    {
                        listUserAndGroupGUIDs.AddRange(upGuidList.Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(),StringSplitOptions.RemoveEmptyEntries));
                    }
                    
                    if (authTypeInInt == (int)Constants.AuthenticationType.WINDOWS_DOMAIN)
                    {
                        //AD and hybrid support
                        //Replacing ADGuids with PGuIds. Because for AD search is being done with actual id. But when we are creating index, we are
                        //actually modified that to PGuIds. To make it working as it is mentioned in previous versions, we are replacing it with pguids
                        InitADAuthenticator(searchRequest.userInformation.userName, searchRequest.userInformation.domain);
                        string groups = security.ADUserAndGroupGUIDs;
                        //resource domain security is existing only for hybrid.
                        if (resourceDomainSecurity != null && searchRequest.userInformation.domain.resourceId > 0) 
                        {
                            GlobalInitializer.getLogger().DebugLvl("SolrDCEndUserSearchCriteria::GetUserAndGroupGuids", 2, "Building using resource domain security. ResourceId:[{0}]", searchRequest.userInformation.domain.resourceId);
                            // The resource domain's GUIDs replace the default AD GUIDs rather than
                            // adding to them.
                            groups = resourceDomainSecurity.ADUserAndGroupGUIDs;
                        }
                        if (!String.IsNullOrEmpty(groups))
                        {
                            listUserAndGroupGUIDs.AddRange(groups.Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(),StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                    // For example, abc becomes "abc" including the quote characters.
                    listFormattedUserAndGroupGUIDs = listUserAndGroupGUIDs.Select(guid => string.Format("\"{0}\"", guid)).ToList();

                    groupGuidsExtracted = true;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrDCEndUserSearchCriteria::GetUserAndGroupGuids", 3, "Required user information is not available in the request to populate users and groups.");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrDCEndUserSearchCriteria::GetUserAndGroupGuids", 1, "Could not populate users and groups");
                GlobalInitializer.getLogger().logException("SolrDCEndUserSearchCriteria::GetUserAndGroupGuids", e);
                groupGuidsExtracted = false;
            }
        }

        /// <summary>
        /// Runs only when POPULATE_SECURITY_FIELDS was set and packages were returned. The database
        /// first sets each package's early-preview and visible-to status from the raw GUIDs.
        /// Packages in an open-access category or subcategory are then also marked visible; this
        /// step only ever sets the flag to true.
        /// </summary>
        protected override void processResponse()
        {
            if (populateSecurityFields && downloadCenterSearchResponse != null && downloadCenterSearchResponse.searchResult != null &&
                downloadCenterSearchResponse.searchResult.packages != null && downloadCenterSearchResponse.searchResult.packages.Count > 0)
            {
                // Updating visibleToUserInfo field for the packages using user and group GUIDs list.
                dbPackage dbDcPackage = new dbPackage();
                dbDcPackage.populateEarlyPreviewAndVisibleToStatus(downloadCenterSearchResponse.searchResult.packages, listUserAndGroupGUIDs);

                // Finding packages that have categories / subcategories enabled for open access 
                List<DCLookupEntity> listOpenAccess = null;
                if(openAccessEntities != null)
                {
                    // Only entities whose attribute has the OPEN_ACCESS bit set count, whatever
                    // other bits are present.
                    listOpenAccess = openAccessEntities.Where(entity => (entity.attribute & (int)AppConstants.DCEntityAttribute.OPEN_ACCESS) == (int)AppConstants.DCEntityAttribute.OPEN_ACCESS).ToList();    
                }
                if(listOpenAccess != null && listOpenAccess.Count > 0)
                {
                    foreach(DCLookupEntity openAccessEntity in listOpenAccess)
                    {
                        foreach(DCPackage package in downloadCenterSearchResponse.searchResult.packages)
                        {
                            if(openAccessEntity.entityType == DCEntityType.CATEGORY)
                            {
                                // If category is open access enabled and package contains that category
                                if(package.category != null && package.category.id == openAccessEntity.id)
                                {
                                    package.isPresentOnVisibleTo = true;
                                }
                            }
                            else if(openAccessEntity.entityType == DCEntityType.SUBCATEGORY)
                            {
                                // If subcategory is open access enabled and package contains that subcategory
                                if(package.subCategory != null && package.subCategory.id == openAccessEntity.id)
                                {
                                    package.isPresentOnVisibleTo = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void BuildPackageStatusCriteria()
        {
            // End users only get packages with APPROVED status. Unlike the admin criteria, this
            // filter does not read showDeletedPackagesOnly.
            string query = QueryLayer.BuildQuery("PKG_STATUS",
                    ((int)AppConstants.PackageStatus.APPROVED).ToString(), QueryOperator.OR);

            QueryLayer.BuildQueryFilter(query);
        }
    }
}
