/*
 * Builds search-engine query strings that limit file search results to what a user may see. The
 * public entry point loads the user's sub-client security data into a shared field, then ORs an
 * end-user criterion (only for USER provider types) with an admin criterion. The end-user
 * criterion ANDs the end-user-only application ids with an ACL filter on the logged-in user's
 * SIDs. The protected builders read that field, so it must be loaded first.
 */
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.security;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib.CustomGen;
using System.Collections.Generic;
using System.Linq;
namespace com.pelvevel.biz.sea
{
    public class DataCubeSearchHelper
    {
        /// <summary>
        /// Filled by BuildExtendedFileSecurityCriteria and read by both protected builders, which
        /// dereference it without a null check.
        /// </summary>
        protected SearchSubClientInfo securityData;


        protected IQueryLayer queryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.PELVEVEL, QueryLayerType.SEARCH_ENGINE, true, false);

        public string BuildExtendedFileSecurityCriteria(int userId, string entityIdList, int entityType)
        {
            List<string> list = new List<string>();

            this.securityData = new dmSecurity().GetSearchSubClientInfo(userId, entityType, entityIdList);

            string queryString = string.Empty;

            // Only USER provider types get the ACL-checked end-user criterion; other users get the
            // admin criterion alone.
            if (new dmSecurity().GetProviderType(userId) == ProviderServiceType.USER)
            {
                queryString = this.BuildEndUserFileSecurityCriteria();
                if (!string.IsNullOrEmpty(queryString))
                {
                    list.Add(queryString);
                }
            }

            queryString = this.BuildFileSearchSecurityCriteria(false);
            if (!string.IsNullOrEmpty(queryString))
            {
                list.Add(queryString);
            }

            // OR means a file passes if it matches either the end-user criterion or the admin
            // criterion.
            queryString = this.queryLayer.BuildQuery(list, QueryOperator.OR );

            return queryString;
        }       

        protected virtual string BuildFileSearchSecurityCriteria(bool isEndUserSearch)
        {
            string result = string.Empty;
            // For an end-user search, sub-clients already in the admin list are removed. Example:
            // end-user {A,B} and admin {B} gives {A}, so B's files are matched by the admin
            // criterion without an ACL check.
            List<string> mediaAgentsToFetch = (isEndUserSearch ? this.securityData.EndUserSearchSubClients.Except(this.securityData.AdminSearchSubClients).ToList<string>() : this.securityData.AdminSearchSubClients);
          
            List<string> list =new List<string>();

            if (mediaAgentsToFetch.Count > 0)
            {
                result = this.queryLayer.BuildQuery("ApplicationId", mediaAgentsToFetch, QueryOperator.OR, false, false);
                list.Add(result);
            }

            // The null-conditional makes a null VM client list compare false, so it is skipped.
            if (this.securityData.AdminSearchVmClients?.Count > 0)
            {
                result = this.queryLayer.BuildQuery("ClientId", this.securityData.AdminSearchVmClients, QueryOperator.OR, false, false);
                list.Add(result);
            }

            // With one sub-query, result already holds it; with none, an empty string is returned.
            if (list.Count > 1)
            {
                result = this.queryLayer.BuildQuery(list, QueryOperator.OR );
            }
         
            return result;
        }
        public string BuildACLQuery(List<string> sidList)
        {
            List<string> subQuery = new List<string>();

            List<string> ownerQuery = new List<string>();

            // A SID on a file's allow list or as its owner grants access.
            subQuery.Add(this.queryLayer.BuildQuery("AllowListSID", sidList, QueryOperator.OR, false, true ));
            subQuery.Add(this.queryLayer.BuildQuery("OwnerSID", sidList, QueryOperator.OR, false,true ));
            string localQuery = this.queryLayer.BuildQuery( subQuery, QueryOperator.OR );
            if (!string.IsNullOrEmpty(localQuery))
            {
                ownerQuery.Add(localQuery);
                // The deny clause is added only when the allow or owner query is non-empty.
                string denyQuery = this.queryLayer.BuildQuery( "DenyListSID", sidList, QueryOperator.AND_NOT, false, false );
                if (!string.IsNullOrEmpty(denyQuery))
                {
                    ownerQuery.Add(denyQuery);
                }
            }
            // The result has the form (allow OR owner) AND NOT deny.
            return queryLayer.BuildQuery( ownerQuery, QueryOperator.AND );
        }

        protected virtual string BuildEndUserFileSecurityCriteria()
        {
            string queryString = string.Empty;
            List<string> list = new List<string>();
            List<string> sidList = new List<string>();
            string localQuery = this.BuildFileSearchSecurityCriteria(true);
            if (!string.IsNullOrEmpty(localQuery))
            {
                FileSecurityIdentifierInfo fileSecurityIdentifierInfo = LogInInfo.GetLoggedInUserSIDs();

                // Users with no SID info or who are not Active Directory users get an empty
                // string, so the caller drops the end-user criterion.
                if ( fileSecurityIdentifierInfo !=null && fileSecurityIdentifierInfo.IsActiveDirectoryUser)
                {
                    list.Add( localQuery );
                    List<string> userAndGroupSIDs = fileSecurityIdentifierInfo.UserAndGroupSIDs;

                    bool grpSIDList = userAndGroupSIDs != null && userAndGroupSIDs.Count > 0;

                    // When there are no group SIDs, the user's own SID alone is used for the ACL
                    // check.
                    if (!string.IsNullOrEmpty(fileSecurityIdentifierInfo.UserSID) && !grpSIDList)
                    {
                        if (userAndGroupSIDs == null)
                        {
                            userAndGroupSIDs = new List<string>();
                        }
                        userAndGroupSIDs.Add(fileSecurityIdentifierInfo.UserSID);
                    }

                    list.Add(this.BuildACLQuery(userAndGroupSIDs));
                    // Files must be in the end-user-only application ids and also pass the ACL
                    // filter.
                    queryString = this.queryLayer.BuildQuery(list, QueryOperator.AND );                                        
                }
            }
            return queryString;
        }

    }
}
