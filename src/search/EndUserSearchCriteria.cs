/*
 * Builds the per-user security part of a search query for file-system content and for email. Each
 * of the two overrides hands off to a private builder that fills a CriteriaGroupBinder, creating
 * one when the caller passes null, and attaches one supplementary criteria group to it. For files,
 * that group matches read ACLs or ownership and excludes deny-ACL entries flagged "RMS". For
 * email, it matches owner or recipient values, or Notes canonical names, depending on the
 * request's service type, and can be replaced by delegate criteria. Both builders read
 * BlacklistedTagIDList, which is loaded lazily and adds a NOT criterion on TAGS when non-empty.
 * They call InitADAuthenticator before reading the security object's SID and GUID values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebDB;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search.utils;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

namespace com.pelvevel.biz.search
{
	   public class EndUserSearchCriteria : FastSearchCriteria
    {
        /// <summary>
        /// Stays null until BlacklistedTagIDList is first read, and is filled once by that getter.
        /// </summary>
        protected List<string> blacklistedTagIDList = null;

        protected override CriteriaGroupBinder BuildFileSecurityFilter(CriteriaGroupBinder criteriaBinder)
        {
            return this.BuildEndUserFileSecurityFilter(criteriaBinder);
        }

        /// <summary>
        /// Fills the FILESYSTEM group. A hit must match a read ACL or the owner, must not match a
        /// deny ACL carrying the "RMS" flag, and, when blacklisted tags exist, must pass the TAGS
        /// criterion. When the caller passes a binder, that same object is changed and returned.
        /// </summary>
        private CriteriaGroupBinder BuildEndUserFileSecurityFilter(CriteriaGroupBinder criteriaBinder)
        {
            CriteriaGroupBinder criteriaGroupBinder = null;
            if (null == criteriaBinder)
            {
                criteriaGroupBinder = new CriteriaGroupBinder(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.FILESYSTEM);
            }
            else
            {
                criteriaGroupBinder = criteriaBinder;
            }
            // Must run before any this.security property is read below, because the SID lists come
            // from the authenticator it sets up.
            InitADAuthenticator(this.searchRequest.userInformation.userName, null);
            // Forced to FILESYSTEM even for a binder passed in, because the ACL groups below are
            // built against this name.
            criteriaGroupBinder.GroupName = Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.FILESYSTEM;
            criteriaGroupBinder.SupplementaryGroupBoolOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_OR;
			criteriaGroupBinder.SupplementaryGroupBindingOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_SET_OP_OR;
			// Turns the user-and-group SID string into a list by running StringReplace with '-'
			// and 'X' and then splitting on the semicolon separator; empty pieces are dropped. An
			// input of "S-1-5;;S-1-2" yields two values, "SX1X5" and "SX1X2".
			ValueOperatorSet userandgroupguidsOperatorSet = SearchUtils.BuildValuesOperatorSet(
				SearchUtils.BuildLiteralValueType(ModifierType.MOD_TYPE_EXACTVALUE, ModifierValue.MOD_XFORMASIS), 
				SearchUtils.StringReplace(this.security.SidCommaDelimitedStringWithGrpMembers, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList(),
				IRBooleanOperator.BOOLEAN_OP_OR);
			// Chooses which second SID list goes into the same set through ref: the list without
			// well-known SIDs when isExcludeWellKnownSIDS is true, otherwise
			// SIDsCommaDelimitedList. Either way, the set built on the previous statement is the
			// one later used for both read and deny ACLs.
			if (SearchUtils.isExcludeWellKnownSIDS())
			{                
                SearchUtils.BuildValuesOperatorSet(SearchUtils.BuildLiteralValueType(ModifierType.MOD_TYPE_EXACTVALUE, ModifierValue.MOD_XFORMASIS),
                    SearchUtils.StringReplace(this.security.SidCommaDelimitedStringWithGrpMembersExclWKSids, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList(),
                    IRBooleanOperator.BOOLEAN_OP_OR,
                    ref userandgroupguidsOperatorSet);
			}
			else
            {
                SearchUtils.BuildValuesOperatorSet(SearchUtils.BuildLiteralValueType(ModifierType.MOD_TYPE_EXACTVALUE, ModifierValue.MOD_XFORMASIS),
                    SearchUtils.StringReplace(this.security.SIDsCommaDelimitedList, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList(),
                    IRBooleanOperator.BOOLEAN_OP_OR,
                    ref userandgroupguidsOperatorSet);
			}
			
            // The read-ACL group is the outer group that the deny and tag criteria are attached to
            // as auxiliary criteria.
            IRFilterCriteriaGroup filterCriteriaGroup = SearchUtils.BuildFilterCriteriaGroup(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.FILESYSTEM, "FILE_READACLS", userandgroupguidsOperatorSet);

            // Holds only the user's own SID, with the same '-' to 'X' mapping, so ownership is
            // matched on the user alone and not on group membership.
            ValueOperatorSet usersidOperatorSet = SearchUtils.BuildValueOperatorSet(
                SearchUtils.BuildLiteralValueType(ModifierType.MOD_TYPE_EXACTVALUE, ModifierValue.MOD_XFORMASIS),                
				SearchUtils.StringReplace(this.security.UserSID, '-', 'X'),
                IRBooleanOperator.BOOLEAN_OP_OR);

            // Passing filterCriteriaGroup by ref adds OWNER to the same group as FILE_READACLS
            // rather than creating a new one.
            SearchUtils.BuildFilterCriteriaGroup("OWNER", usersidOperatorSet, ref filterCriteriaGroup);

            // Reuses the same SID set for the deny-ACL check, so any SID that grants read access
            // can also trigger the deny exclusion.
            IRFilterCriteriaGroup filterCriteriaGroup1 = SearchUtils.BuildFilterCriteriaGroup(criteriaGroupBinder.GroupName, "FILE_DENYACLS", userandgroupguidsOperatorSet);

            ValueOperatorSet securityflagsOperatorSet1 = SearchUtils.BuildValueOperatorSet(
                SearchUtils.BuildLiteralValueType(ModifierType.MOD_TYPE_EXACTVALUE, ModifierValue.MOD_XFORMASIS),                
				"RMS",
                IRBooleanOperator.BOOLEAN_OP_OR);

            // Combines the deny ACL with the "RMS" DCFLAGS value in one group, which the next line
            // negates as a whole.
            SearchUtils.BuildFilterCriteriaGroup("DCFLAGS", securityflagsOperatorSet1, ref filterCriteriaGroup1);
            filterCriteriaGroup1.IntraGroupBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_NOT;
            filterCriteriaGroup.AddAuxCriteria(filterCriteriaGroup1);
			
			// Keep Aux Set Boolean Operator as AND. If this is OR it means that
			// a. If items have tags then return all data that user has access to (top part of the Aux criteria)
			// b. If items have blacklisted tags and user has access then exclude all items with blacklisted tags (bottom part of Aux criteria)
			// The expected behavior is to return all the data the user has access to if data is not tagged.
			filterCriteriaGroup.AuxSetBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_AND;
			filterCriteriaGroup.AuxBindingBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_AND;
			
			// With an empty blacklist no TAGS criterion is added, and access depends only on the
			// ACL and owner criteria.
			if (this.BlacklistedTagIDList.Count > 0)
			{
				// BOOLEAN_OP_NOT on the tag values means items carrying any listed tag ID are
				// filtered out.
				ValueOperatorSet TagIdOperatorSet = SearchUtils.BuildValuesOperatorSet(SearchUtils.BuildLiteralValueType(
					ModifierType.MOD_TYPE_EXACTVALUE,
					ModifierValue.MOD_XFORMASIS),                    
                    this.BlacklistedTagIDList,
					IRBooleanOperator.BOOLEAN_OP_NOT);

				IRFilterCriteriaGroup tagIDBlackListFilterCriteriaGroup = SearchUtils.BuildFilterCriteriaGroup(
					criteriaGroupBinder.GroupName,
					"TAGS",
					TagIdOperatorSet);
				tagIDBlackListFilterCriteriaGroup.IntraGroupBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_SET_OP_OR;
				filterCriteriaGroup.AddAuxCriteria(tagIDBlackListFilterCriteriaGroup);
			}
            
			// Only this single combined group is added; the binder's OR operators set earlier
			// govern how it joins any supplementary groups already on a binder passed in.
			criteriaGroupBinder.AddSupplementaryCriteria(filterCriteriaGroup);
            return criteriaGroupBinder;
        }

        protected override CriteriaGroupBinder BuildEmailSecurityFilter(CriteriaGroupBinder criteriaBinder)
        {
            return this.BuildEndUserEmailSecurityFilter(criteriaBinder);
        }

        /// <summary>
        /// Fills the EMAIL group. The base criterion negates the "RMS" DCFLAGS value. An owner or
        /// recipient criterion is added next, using Notes canonical names for EMAIL service type
        /// and AD GUIDs for EXCHANGE. A blacklist TAGS criterion follows when the blacklist is
        /// non-empty. Delegate criteria, when present, decide which group is attached.
        /// </summary>
        private CriteriaGroupBinder BuildEndUserEmailSecurityFilter(CriteriaGroupBinder criteriaBinder)
        {
            string methodName = nameof(EndUserSearchCriteria) + ":" + nameof(BuildEndUserEmailSecurityFilter);

            CriteriaGroupBinder result = criteriaBinder;

            if (null == criteriaBinder)
            {
                result = new CriteriaGroupBinder(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL);
            }
            // Forced to EMAIL even on a binder passed in, matching the group names used for the
            // criteria below.
            result.GroupName = Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL;
            result.SupplementaryGroupBoolOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_OR;
            result.SupplementaryGroupBindingOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_SET_OP_OR;

            var securityflagsOperatorSet1 = SearchUtils.BuildValueOperatorSet(SearchUtils.BuildLiteralValueType(ModifierType.MOD_TYPE_EXACTVALUE, ModifierValue.MOD_XFORMASIS),                
				"RMS", 
                IRBooleanOperator.BOOLEAN_OP_NOT);

            var filterCriteriaGroup = new IRFilterCriteriaGroup(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL);
            var filterCriteriaGroup1 = SearchUtils.BuildFilterCriteriaGroup(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL, "DCFLAGS", securityflagsOperatorSet1);
            filterCriteriaGroup1.IntraGroupBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_SET_OP_OR;
            filterCriteriaGroup.AuxBindingBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_AND;
            filterCriteriaGroup.AuxSetBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_AND;
            filterCriteriaGroup.AddAuxCriteria(filterCriteriaGroup1);

			// Either user record can select the Notes path; the Domino record is used when the
			// regular user information is null.
			if ((this.searchRequest.userInformation != null && this.searchRequest.userInformation.domain.serviceType == (int)eSearchServiceType.EMAIL)
					|| (this.searchRequest.dominoUserInformation != null && this.searchRequest.dominoUserInformation.domain.serviceType == (int)eSearchServiceType.EMAIL))
			{
				// The GUID comes from userInformation when it is present and from the Domino user
				// otherwise, mirroring the condition above.
				string canonicalName = dmSecurity.GetCanonicalName(this.searchRequest.userInformation != null ? this.searchRequest.userInformation.userGuid : this.searchRequest.dominoUserInformation.userGuid);
				GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Building criteria for user :[{0}], canonicalName:[{1}]", this.searchRequest.dominoUserInformation?.userName ?? this.searchRequest.userInformation?.userName, canonicalName);
				if (!string.IsNullOrEmpty(canonicalName))
				{
					var dm = new dmSecurity();
					var canonicalNames = dm.GetCanonicalNames(canonicalName, true);
					// A null or empty name list skips the mapping and is passed unchanged to
					// BuildValuesOperatorSet.
					if (canonicalNames != null && canonicalNames.Count > 0)
					{
						// Replace '-' character with 'X'
						canonicalNames = canonicalNames.Select(item => SearchUtils.StringReplace(item, '-', 'X')).ToList();
						GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Replacing - with X");
					}
					var notesUserOperatorSet = SearchUtils.BuildValuesOperatorSet(
						SearchUtils.BuildLiteralValueType(
							ModifierType.MOD_TYPE_EXACTVALUE,
							ModifierValue.MOD_XFORMASIS),
						canonicalNames,
						IRBooleanOperator.BOOLEAN_OP_OR);

					var mailboxOwnerFilterCriteriaGroup = SearchUtils.BuildFilterCriteriaGroup(
						Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL,
						"OWNER",
						notesUserOperatorSet);

					filterCriteriaGroup.AddAuxCriteria(mailboxOwnerFilterCriteriaGroup);
				}
				else
				{
					// On this path the method returns before any supplementary criteria are added.
					// The binder comes back without the DCFLAGS, delegate or tag criteria, and the
					// caller sees only the error added to searchResponse.errList.
					string errorMessage = "Unable to build supplementary criteria for LN Email. Canonical name is Empty";
					GlobalInitializer.getLogger().DebugLvl(methodName, 1, errorMessage);
					Error error = new Error();
					error.errorCode = (int)BCCErrorCodes.ERROR_CODE_LN_SEARCH_QUERY_BUILDER_UNABLE_TO_BUILD_CRITERIA;
					error.errLogMessage = errorMessage;
					searchResponse.errList.Add(error);
					return result;
				}
			}
			else if (this.searchRequest.userInformation != null && this.searchRequest.userInformation.domain.serviceType == (int)eSearchServiceType.EXCHANGE)
            {
				GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Building criteria for user :[{0}]", this.searchRequest.userInformation.userName);
				// Needed here because this.security supplies the AD GUIDs read on the next lines;
				// the Notes path above does not use it.
				InitADAuthenticator(this.searchRequest.userInformation.userName, null);
                string adUserGUID = this.security.ADUserGUID;
                string adUserAndGroupGUIDs = this.security.ADUserAndGroupGUIDs;
                // The resource-domain GUIDs replace the account-domain ones only when
                // resourceDomainSecurity exists and resourceId is above 0. A null domain makes the
                // null-conditional comparison false, so the defaults are kept.
                if (this.resourceDomainSecurity != null && this.searchRequest?.userInformation?.domain?.resourceId > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Building using resource domain security. ResourceId:[{0}]", this.searchRequest.userInformation.domain.resourceId);
                    adUserGUID = this.resourceDomainSecurity.ADUserGUID;
                    adUserAndGroupGUIDs = this.resourceDomainSecurity.ADUserAndGroupGUIDs;
                }
                var adUserGUIDOperatorSet = SearchUtils.BuildValueOperatorSet(
                    SearchUtils.BuildLiteralValueType(
                        ModifierType.MOD_TYPE_EXACTVALUE,
                        ModifierValue.MOD_XFORMASIS),
                        SearchUtils.StringReplace(adUserGUID, '-', 'X'),

                    IRBooleanOperator.BOOLEAN_OP_OR);

                // Holds the user's and groups' GUIDs, used only for the recipient-list criterion
                // below. OWNER is matched on the user GUID alone.
                var adUserGUIDsOperatorSet = SearchUtils.BuildValuesOperatorSet(
                    SearchUtils.BuildLiteralValueType(
                        ModifierType.MOD_TYPE_EXACTVALUE,
                        ModifierValue.MOD_XFORMASIS),
                        SearchUtils.StringReplace(adUserAndGroupGUIDs, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList(),
                    IRBooleanOperator.BOOLEAN_OP_OR);

                var mailboxOwnerFilterCriteriaGroup = SearchUtils.BuildFilterCriteriaGroup(
                    Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL,
                    "OWNER",
                    adUserGUIDOperatorSet);


                var userPreferences = new UserPreferences();
                var mailboxOwnership =
                                userPreferences
                                    .getPreference(
                                        this.searchRequest.userInformation.userGuid,
                                        SiteMode.SITEMODE_INTERNAL.ToString(),
                                        EDMUserPreference.EDM_MYEMAILS_DEFAULT_VIEW.ToString()
                                    );
                // The comparison ignores case. Any other value, including a null preference, which
                // string.Compare treats as less than any string, adds EMAIL_RECIPIENTLIST to the
                // owner group. Only "Mailbox ownership" restricts results to owned mailboxes.
                if (string.Compare(mailboxOwnership, "Mailbox ownership", true) != 0)
                {
                    SearchUtils.BuildFilterCriteriaGroup(
                        "EMAIL_RECIPIENTLIST",
                        adUserGUIDsOperatorSet,
                        ref mailboxOwnerFilterCriteriaGroup);
                }


                filterCriteriaGroup.AddAuxCriteria(mailboxOwnerFilterCriteriaGroup);
            }

            // The tag criterion is built even when the blacklist is empty; the Count checks below
            // decide whether it is attached.
            CriteriaGroupBinder delegateCriteria = DelegateHelper.GetEmailDelegateCriteria(this.searchRequest);
            ValueOperatorSet tagIdOperatorSet = SearchUtils.BuildValuesOperatorSet(SearchUtils.BuildLiteralValueType(
                ModifierType.MOD_TYPE_EXACTVALUE,
                ModifierValue.MOD_XFORMASIS),                
                BlacklistedTagIDList,
                IRBooleanOperator.BOOLEAN_OP_NOT);

            IRFilterCriteriaGroup tagIDBlackListFilterCriteriaGroup = SearchUtils.BuildFilterCriteriaGroup(
                result.GroupName,
                "TAGS",
                tagIdOperatorSet);

            tagIDBlackListFilterCriteriaGroup.IntraGroupBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_SET_OP_OR;

            // When delegate criteria exist, only filterCriteriaGroupDelegate is attached to the
            // binder. The DCFLAGS and owner criteria collected in filterCriteriaGroup are not
            // added on this branch.
            if (delegateCriteria != null)
            {
                IRFilterCriteriaGroup filterCriteriaGroupDelegate = new IRFilterCriteriaGroup(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL);
                filterCriteriaGroupDelegate.AuxSetBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_AND;
				filterCriteriaGroupDelegate.AuxBindingBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator.BOOLEAN_OP_AND;
                filterCriteriaGroupDelegate.AddAuxCriteria(delegateCriteria);

                if (this.BlacklistedTagIDList.Count > 0)
                {
                    filterCriteriaGroupDelegate.AddAuxCriteria(tagIDBlackListFilterCriteriaGroup);
                }

                result.AddSupplementaryCriteria(filterCriteriaGroupDelegate);
            }
            else
            {
                // Without delegates, the blacklist is appended to the owner group, so it is ANDed
                // with the DCFLAGS and owner criteria through the AND operators set earlier.
                if (this.BlacklistedTagIDList.Count > 0)
                {
                    filterCriteriaGroup.AddAuxCriteria(tagIDBlackListFilterCriteriaGroup);
                }
                result.AddSupplementaryCriteria(filterCriteriaGroup);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the authenticator only when none exists or its fully qualified user name
        /// differs, ignoring case under the current culture, from the request's user name. The
        /// comparison uses searchRequest.userInformation.userName rather than the userName
        /// argument. The item argument is always replaced with the request's own domain before the
        /// base call, so callers passing null still supply a domain.
        /// </summary>
        protected override void InitADAuthenticator(string userName, DomainInfo item)
        {
            if ((this.security == null) || (!(this.security.FullyQualifiedSearchUserName).Equals(this.searchRequest.userInformation.userName, StringComparison.CurrentCultureIgnoreCase)))
            {
                item = this.searchRequest.userInformation.domain;
                base.InitADAuthenticator(userName, item);
            }
        }

        /// <summary>
        /// Loads the blacklist on first access and caches it for the lifetime of this instance, so
        /// later changes to the blacklist are not seen. Null and empty entries are skipped. Never
        /// returns null, which lets the builders test Count directly.
        /// </summary>
        public List<string> BlacklistedTagIDList
        {
            get
            {
                if (null == this.blacklistedTagIDList)
                {
                    this.blacklistedTagIDList = new List<string>();
                    foreach (var item in new dmTagging().getBlacklistedTagIDList())
                    {
                        if ((null != item) && (!string.IsNullOrEmpty(item)))
                        {
                            this.blacklistedTagIDList.Add(item);
                        }
                    }
                }
                return this.blacklistedTagIDList;
            }
        }
    }
}
