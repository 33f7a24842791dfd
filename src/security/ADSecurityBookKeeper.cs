using System;
using System.Collections.Generic;
using System.Linq;

using DM2ContentIndexingMsg;

using DM2WebLib.Security;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.security
{
	using DM2ContentIndexingMsg = global::DM2ContentIndexingMsg;
	/// <summary>
	/// This class is solely being used to keep up a memoized map from userIDs -> fully constructed Authenticator objects. This is so
	/// SPEAR can save on executing 2 ldap calls per security check and that this process can potentially be pushed down
	/// into index
	/// </summary>
	class ADSecurityBookKeeper
	{
		/// <summary>
		/// Created eagerly during type initialisation; the private constructor leaves Instance as
		/// the only way to reach the cache.
		/// </summary>
		private static readonly ADSecurityBookKeeper __instance__ = new ADSecurityBookKeeper();
		/// <summary>
		/// Guards every read and write of securityMap, both in InitializeAndReturnCurrentSecurity
		/// and in the SecurityMap setter.
		/// </summary>
		private static readonly object                __lock__     = new object();

		internal static ADSecurityBookKeeper Instance { 
			get { return ADSecurityBookKeeper.__instance__; }
		}

		private ADSecurityBookKeeper() {
		}

		#region Fields

        /// <summary>
        /// Values are stored only after a successful AD authentication, so every cached
        /// Authenticator has already logged in once.
        /// </summary>
        private Dictionary<string, Authenticator> securityMap = new Dictionary<string, Authenticator>();

		#endregion Fields

		#region Other - Methods

        /// <summary>Constructs all the multivalued lists that can be retrieved from a fully constructed Authenticator object</summary>
        /// <param name="currentAuth">The fully constructed Authenticator</param>
        /// <returns>A dictionary from a UserStringListType to a specific list value.</returns>

        private Dictionary<UserStringListType, ICollection<string>> GetUserListsFromAuthenticator(Authenticator currentAuth) {
            // Returns an empty dictionary for a null Authenticator, and adds each list kind only
            // when its source string is non-empty.
            Dictionary<UserStringListType, ICollection<string>> userLists = new Dictionary<UserStringListType, ICollection<string>>();
            if (currentAuth == null) {
                return userLists;
            }

            string strADUserGUID = currentAuth.ADUserGUID;
            if (!string.IsNullOrEmpty(strADUserGUID)) {
                List<string> lstADUserGUID = new List<string>();
                lstADUserGUID.Add(strADUserGUID);
                userLists.Add(UserStringListType.ADUserGUID, lstADUserGUID);
            }

            string strADUserAndGroupGUIDs = currentAuth.ADUserAndGroupGUIDs;
            if (!string.IsNullOrEmpty(strADUserAndGroupGUIDs)) {
                // Multi-valued strings have every '-' turned into 'X' and are then split on the
                // characters of SEMICOLON_SEPARATOR, dropping empty pieces. If the separator is
                // ";", then "S-1-5;S-1-6;" becomes ["SX1X5", "SX1X6"].
                List<string> lstADUserAndGroupGUIDs = SearchUtils.StringReplace(strADUserAndGroupGUIDs, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                userLists.Add(UserStringListType.ADUserAndGroupGUIDs, lstADUserAndGroupGUIDs);
            }

            string strSID = currentAuth.UserSID;
            if (!string.IsNullOrEmpty(strSID)) {
                List<string> lstSID = new List<string>();
                lstSID.Add(strSID);
                userLists.Add(UserStringListType.SID, lstSID);
            }

            string strSIDsCommaDelimitedList = currentAuth.SIDsCommaDelimitedList;
            if (!string.IsNullOrEmpty(strSIDsCommaDelimitedList)) {
                List<string> lstSIDsCommaDelimitedList = SearchUtils.StringReplace(strSIDsCommaDelimitedList, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                if (lstSIDsCommaDelimitedList != null) {
                    userLists.Add(UserStringListType.SIDsCommaDelimitedList, lstSIDsCommaDelimitedList);
                }
            }

            string strSIDsCommaDelimitedStringWithGrpMembers = currentAuth.SidCommaDelimitedStringWithGrpMembers;
            if (!string.IsNullOrEmpty(strSIDsCommaDelimitedStringWithGrpMembers)) {
                List<string> lstSIDsCommaDelimitedStringWithGrpMembers = SearchUtils.StringReplace(strSIDsCommaDelimitedStringWithGrpMembers, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                if (lstSIDsCommaDelimitedStringWithGrpMembers != null) {
                    userLists.Add(UserStringListType.SIDsCommaDelimitedStringWithGrpMembers, lstSIDsCommaDelimitedStringWithGrpMembers);
                }
            }

            string strSIDsWithGroupMembersExclWellKnownSIDs = currentAuth.SidCommaDelimitedStringWithGrpMembersExclWKSids;
            if (!string.IsNullOrEmpty(strSIDsWithGroupMembersExclWellKnownSIDs)) {
                List<string> lstSIDsWithGroupMembersExclWellKnownSIDs = SearchUtils.StringReplace(strSIDsWithGroupMembersExclWellKnownSIDs, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                if (lstSIDsWithGroupMembersExclWellKnownSIDs != null) {
                    userLists.Add(UserStringListType.SIDsWithGroupMembersExclWellKnownSIDs, lstSIDsWithGroupMembersExclWellKnownSIDs);
                }
            }

            return userLists;
        }

        /// <summary>
        /// Constructs a specific List type from a fully constructed Authenticator object
        /// </summary>
        /// <param name="currentAuth">The fully constructed Authenticator object</param>
        /// <param name="extractionType">The type of List you would like to construct</param>
        /// <returns>A fully constructed List of strings</returns>
        private ICollection<string> GetUserListFromAuthenticator(Authenticator currentAuth, UserStringListType extractionType) {
            // Builds only the requested kind, using the same conversion rules as
            // GetUserListsFromAuthenticator. It returns null when the source string is empty or
            // the kind is unknown. currentAuth must be non-null, because it is dereferenced
            // without a check.
            ICollection<string> userList = null;
            switch (extractionType) {
                case UserStringListType.ADUserGUID:
                    string strADUserGUID = currentAuth.ADUserGUID;
                    if (!string.IsNullOrEmpty(strADUserGUID)) {
                        userList = new List<string>();
                        userList.Add(strADUserGUID);
                    }
                    break;

                case UserStringListType.ADUserAndGroupGUIDs:
                    string strADUserAndGroupGUIDs = currentAuth.ADUserAndGroupGUIDs;
                    if (!string.IsNullOrEmpty(strADUserAndGroupGUIDs)) {
                        userList = SearchUtils.StringReplace(strADUserAndGroupGUIDs, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    break;

                case UserStringListType.SID:
                    string strSID = currentAuth.UserSID;
                    if (!string.IsNullOrEmpty(strSID)) {
                        userList = new List<string>();
                        userList.Add(strSID);
                    }
                    break;

                case UserStringListType.SIDsCommaDelimitedList:
                    string strSIDsCommaDelimitedList = currentAuth.SIDsCommaDelimitedList;
                    if (!string.IsNullOrEmpty(strSIDsCommaDelimitedList)) {
                        userList = SearchUtils.StringReplace(strSIDsCommaDelimitedList, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    break;

                case UserStringListType.SIDsCommaDelimitedStringWithGrpMembers:
                    string strSIDsCommaDelimitedStringWithGrpMembers = currentAuth.SidCommaDelimitedStringWithGrpMembers;
                    if (!string.IsNullOrEmpty(strSIDsCommaDelimitedStringWithGrpMembers)) {
                        userList = SearchUtils.StringReplace(strSIDsCommaDelimitedStringWithGrpMembers, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    break;

                case UserStringListType.SIDsWithGroupMembersExclWellKnownSIDs:
                    string strSIDsWithGroupMembersExclWellKnownSIDs = currentAuth.SidCommaDelimitedStringWithGrpMembersExclWKSids;
                    if (!string.IsNullOrEmpty(strSIDsWithGroupMembersExclWellKnownSIDs)) {
                        userList = SearchUtils.StringReplace(strSIDsWithGroupMembersExclWellKnownSIDs, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    break;
                default:
                    userList = null;
                    break;
            }
            return userList;
        }

		/// <summary>
		/// Given a list of domain users and the type of list you would like to return, this method will traverse the users and construct the list you want.
		/// </summary>
		internal ICollection<string> GetUsersGroupsFromUserList(ICollection<string> domainUsers, UserStringListType extractionType, List<DM2ContentIndexingMsg.DomainInfo> domainInfoList) {
			
            // Returns the input collection unchanged if nothing was produced or the outer loop
            // throws; otherwise it returns a new list with one element per non-blank input entry.
            string strMethodName = "ADSecurityBookKeeper:GetUsersGroupsFromUserList";
            ICollection<string> transformedDomainUserList = domainUsers;
            List<string> lstUsersGroups = new List<string>();

            Authenticator currentAuth = null;
			try {
                foreach (string strDomainUser in domainUsers) {
                    // Embedded double quotes are stripped, and the entry is trimmed before parsing
                    // and before the fallback below.
                    string strADUser = strDomainUser.Replace("\"", "");
                    ICollection<string> lstADUsersGroups = new List<string>();
                    try {
                        // Blank entries are skipped entirely and contribute no fallback element.
                        if (string.IsNullOrEmpty(strADUser.Trim())) {
                            continue;
                        }

                        currentAuth = null;
                        // Each entry needs a valid domain/user split and a matching valid
                        // DomainInfo; otherwise no Authenticator is fetched and the entry falls
                        // back to its own name.
                        DomainUser domainUserCombo = SearchUtils.GetDomainUser(strADUser.Trim());
                        if (SearchUtils.ValidateDomainUserCombo(domainUserCombo)) {
                            DM2ContentIndexingMsg.DomainInfo domainInfoItem = SearchUtils.GetDomainItem(domainInfoList, domainUserCombo.DomainName);
                            if (SearchUtils.ValidateDomainInfo(domainInfoItem)) {
                                currentAuth = InitializeAndReturnCurrentSecurity(domainUserCombo.UserName, domainInfoItem);
                                if (currentAuth != null) {
                                    ICollection<string> userList = GetUserListFromAuthenticator(currentAuth, extractionType);
                                    if (userList != null && userList.Count > 0) {
                                        // Wraps each item in backslash-quote and joins the items
                                        // with spaces into a single element. For example, items A
                                        // and B give \"A\" \"B\".
                                        string strList = "";
                                        foreach (string item in userList) {
                                            if (strList.Equals("")) {
                                                strList = "\\\"" + item + "\\\"";
                                            }
                                            else {
                                                strList = strList + " \\\"" + item + "\\\"";
                                            }
                                        }
                                        lstADUsersGroups.Add(strList);
                                    }
                                }
                            }
                        }
                    } catch (Exception ex) {
                        // A failure for one user is logged and that user falls back to its name,
                        // while the loop continues with the next entry.
                        GlobalInitializer.getLogger().logException(strMethodName, ex);
                    }
                    if (lstADUsersGroups.Count == 0) {
                        lstUsersGroups.Add(strADUser.Trim().Replace("\\", "\\\\"));
                    } else {
                        lstUsersGroups.AddRange(lstADUsersGroups);
                    }
                }
                if (lstUsersGroups != null && lstUsersGroups.Count > 0)
                    transformedDomainUserList = lstUsersGroups;
			} catch (Exception exc) {
				GlobalInitializer.getLogger().logException(strMethodName, exc);
			}
			return transformedDomainUserList;
		}

		/// <summary>
		/// Attempts to retrieve a fully constructed Authenticator from a dictionary if it exists. If it doesn't, it instances an instance and generates all the information
		/// necessary and then proceeds to inject the new Authenticator into the master dictionary
		/// </summary>
		private Authenticator InitializeAndReturnCurrentSecurity(string userName, DM2ContentIndexingMsg.DomainInfo item) {
            // Cache key: for example, domain "CORP" and user "jdoe" give "CORP\jdoe".
            string strSearchKeyName = item.domainName + "\\" + userName;
			Authenticator currentAuth = null;
            // The lock spans both the lookup and the AD authentication, so one slow login delays
            // every other caller that needs the cache.
            lock(__lock__) {
			    if (item != null) {
				    // the instantiation of Authenticator may not be thread-safe as it has multiple static items that are accessed in the instance constructor.
                    if(securityMap.ContainsKey(strSearchKeyName)) {
                        currentAuth = securityMap[strSearchKeyName];
                    } else {
                        // The authenticator is stored in the cache and returned, so it is only
                        // disposed when the login fails or throws.
                        currentAuth = new Authenticator();
                        try {
                            currentAuth.ADServerName = item.hostName;
                            // Authenticates with the domain's service account and its decrypted
                            // password. Only a successful result is cached, so a user whose login
                            // failed is tried again on every call.
                            if (currentAuth.AuthenticateAgainstAD(item.serviceUserName, DM2WebLib.dmConf.GetDecryptedPassword(item.servicePassword), item.domainName, item.secureLDAP, 0, string.Empty)) {
						        // SearchUserName is set before the object is shared through the
						        // map.
						        currentAuth.SearchUserName = userName;
                                securityMap.Add(strSearchKeyName, currentAuth);
                            } else {
                                currentAuth.Dispose();
                                return null;
                            }
                        } catch {
                            currentAuth.Dispose();
                            throw;
                        }
                    }
			    }
            }
			return currentAuth;
		}

		#endregion Other - Methods

		#region Other - Properties

		/// <summary>
		/// Sets a new map into the master dictionary. In the normal course of this class, there shouldn't be a need to add a prebuilt map
		/// </summary>
		internal Dictionary<string, Authenticator> SecurityMap
        {
            // A null value is ignored. When no map exists yet, the given dictionary itself becomes
            // the cache; otherwise only keys not already present are added, so existing
            // Authenticators always win.
            set
            {
                lock(__lock__) {
                    if(value != null) {
                        if(securityMap == null) {
                            securityMap = value;
                        } else {
                            foreach(KeyValuePair<string, Authenticator> secEntry in value) {
                                Authenticator verySecretValue;
                                if(!securityMap.TryGetValue(secEntry.Key, out verySecretValue)) {
								    securityMap.Add(secEntry.Key, secEntry.Value);
							    }
                            }
                        }
                    }
                }
            }
        }

		#endregion Other - Properties

		#region Other - Nested Types
		/// <summary>
		/// Selects which identity list GetUserListFromAuthenticator builds; each value corresponds
		/// to one Authenticator property.
		/// </summary>
		internal enum UserStringListType
		{
			ADUserGUID                             = 0,
			ADUserAndGroupGUIDs                    = 1,
			SID                                    = 2,
			SIDsCommaDelimitedList                 = 3,
			SIDsCommaDelimitedStringWithGrpMembers = 4,
			SIDsWithGroupMembersExclWellKnownSIDs  = 5,
		}
		#endregion Other - Nested Types
	}
}
