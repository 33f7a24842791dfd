/*
 * Builds, for one user or for a set of groups, a list that maps each delegate user GUID to a
 * mailbox name and the folders it may reach. The data comes from the delegate table and is cached
 * under a per-user key for a time read from a registry setting. The interface overload keys the
 * cache by the user GUID. The overload taking group GUIDs rewrites their separators, queries with
 * that text instead of the user GUID and keys the cache by an MD5 hex hash of it. getDelegateInfo
 * merges rows per delegate and skips rows whose access is empty or "None". A root folder "\" means
 * the whole mailbox, so it clears that delegate's folder list.
 */
using System;
using DM2ContentIndexingMsg;
using System.Diagnostics;
using System.Collections.Generic;
using DM2WebDB;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using DM2WebLib.DM2Cache;
using DM2WebLib;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.dataService
{
    public class MBUserDelegateMapImpl : IDataService 
    {
        public MBUserDelegateMapImpl()
        {
        }

        /// <summary>
        /// With three arguments this overload is chosen over the one with the optional parameter.
        /// It passes a null hash, so the cache key falls back to userGUID.
        /// </summary>
        public void execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();
            if (resp.listOfDelegates == null)
                resp.listOfDelegates = new List<MBUserDelegateMap>();
            PopulateDelegates(ref resp, ccn, userGUID, null);
        }

		// userGroupGUIDS is delimited list
        public void execute(ref DataServiceResp resp, int ccn, string userGUID, string userGroupGUIDS = "")
        {
            // Stays null when no groups are given, so the cache key again uses userGUID.
            string inputUserGuidHash = null;
            if (!string.IsNullOrEmpty(userGroupGUIDS))
            {
                // Each ";" becomes "};{" and the "{0}" format adds nothing: "A;B" becomes "A};{B".
                // This text replaces userGUID for the query and for the hash.
                userGroupGUIDS = string.Format("{0}",
                                         userGroupGUIDS.Replace(";", "};{"));
                userGUID = userGroupGUIDS;
                // Hashing gives a fixed 32-character key however long the group list is.
                inputUserGuidHash = GetUserGuidHash(userGUID);
            }
            if (resp.errList == null)
                resp.errList = new List<Error>();
            if (resp.listOfDelegates == null)
                resp.listOfDelegates = new List<MBUserDelegateMap>();
            PopulateDelegates(ref resp, ccn, userGUID, inputUserGuidHash);
        }

        private void PopulateDelegates(ref DataServiceResp resp, int ccn, string userGUID, string inputCacheKey)
        {
            try
            {
                // Example: user GUID "X" with no hash gives "EXCHANGE_DELEGATES_FOR_USER_X".
                string cacheKey = string.Format("EXCHANGE_DELEGATES_FOR_USER_{0}", inputCacheKey ?? userGUID);
                // The "as" cast yields null for a missing entry or for a value of another type,
                // and either case rebuilds the list. This replaces any list already on resp.
                resp.listOfDelegates = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.DATA_SERVICE_IMPL) as List<MBUserDelegateMap>;
                if (resp.listOfDelegates == null)
                {
                    resp.listOfDelegates = new List<MBUserDelegateMap>();
                    Error err = new Error();
                    Dictionary<string, DelegateStruct> delegates = getDelegateInfo(userGUID, ref err);
                    // Only a null table sets an error code (2206). In that case nothing is cached,
                    // so the next call queries again.
                    if ( err != null && err.errorCode > 0)
                    {
                        resp.errList.Add(err);
                    }
                    else
                    {
                        // An empty result is still cached as an empty list, so users with no
                        // delegates are not queried again until the entry expires.
                        if (delegates != null && delegates.Keys != null && delegates.Keys.Count > 0)
                        {
                            MBDelegate delegateObj = null;
                            MBUserDelegateMap mbUserDelagateMapObj = null;
                            foreach (var pair in delegates)
                            {
                                DelegateStruct inram = pair.Value;
                                delegateObj = new MBDelegate();
                                delegateObj.delegatedMailboxName = inram.delegatedMailboxName;
                                delegateObj.folderNames = inram.FolderNames;
                                delegateObj.userGUID = inram.UserGUID;
                                mbUserDelagateMapObj = new MBUserDelegateMap();
                                mbUserDelagateMapObj.userGUID = pair.Key;
                                mbUserDelagateMapObj.delegateInfo = delegateObj;
                                resp.listOfDelegates.Add(mbUserDelagateMapObj);
                            }
                        }

                        // The expiry is in minutes with a default of 180. 180 * 60 = 10800 seconds
                        // is passed to the cache.
                        int expiryinmins = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("nAbsExpirationTimeToFetchDelegatesInMins", 180);
                        CacheImpl.AddWithExpiry(cacheKey, resp.listOfDelegates, CacheImpl.CacheEntity.DATA_SERVICE_IMPL, expiryinmins * 60);
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("MBUserDelegateMapImpl:PopulateDelegates", 5, "Using delegates information in cache. Count of delegate entries: {0}", resp.listOfDelegates.Count);

                }

            }
            catch (Exception e)
            {
                // If building fails partway, resp.listOfDelegates keeps whatever was added and
                // nothing is cached.
                Error errorObj = new Error();
                errorObj.errLogMessage = e.StackTrace;
                errorObj.errorCode = (int)ServerErrorCodes.MBUSER_DELEGATE_MAP_IMPL_ERROR;
                resp.errList.Add(errorObj);
            }
        }

        /// <summary>
        /// Returns null with err filled when the query gives no table. Otherwise it returns a
        /// dictionary, which may be empty, keyed by delegate GUID without braces.
        /// </summary>
        private Dictionary<string, DelegateStruct> getDelegateInfo(string userGUID, ref Error err)
        {
            Dictionary<string, DelegateStruct> delegates = null;
            DataTable dt = new dmDelegate().GetDelegateInfo(userGUID);
            if (dt == null)
            {
                err.errLogMessage = "Unable to get Delegates. This may be due to an error/there are no delegates for the user. Please check the Error List";
                err.errorCode = 2206;
            }
            else
            {
                delegates = new Dictionary<string, DelegateStruct>();
                if (dt.Rows != null && dt.Rows.Count > 0)
                {
                    delegates = new Dictionary<string, DelegateStruct>();

                    // maintenance list to make sure same delegated mailboxname doesnt get entered multiple times.
                    List<string> delegatedMailboxList = new List<string>();
                    // Row order matters because delegatedMailboxList is shared by every delegate
                    // in this call. For mailbox M with rows "\Inbox", then "\", then "\Sent",
                    // Inbox is added, then cleared by the root row, and Sent is refused because M
                    // is now listed. The delegate ends unrestricted.
                    foreach (DataRow row in dt.Rows)
                    {
                        DelegateStruct delegateStructObj = null;
                        // All leading "{" and trailing "}" are removed, so "{ABC}" and "ABC" map
                        // to the same key.
                        string id = row[((dmDelegate.Column)(1)).ToString()].ToString().TrimStart("{".ToCharArray()).TrimEnd("}".ToCharArray());
                        string delegateAccess = row[((dmDelegate.Column)(3)).ToString()].ToString();
                        delegates.TryGetValue(id, out delegateStructObj);

                        // sentitive area. MBUSerDgelateMap (basically the guid for the user is indexed and accessd
                        if (delegateStructObj == null)
                        {
                            delegateStructObj = new DelegateStruct();
                            // The entry is added before the access check, so a delegate whose rows
                            // are all "None" still appears in the result.
                            delegates.Add(id, delegateStructObj);
                        }

                        // find delegate Acccessibility. Now I care about usre all and Specific User/Group OR none
                        if (!string.IsNullOrEmpty(delegateAccess) && !delegateAccess.Equals("None", StringComparison.InvariantCultureIgnoreCase))
                        {

                            string delegateFolderPath = row[((dmDelegate.Column)(0)).ToString()].ToString();
                            // A folder is added only if it is non-empty, is not the root, is not
                            // already listed and its mailbox has not already been marked
                            // unrestricted.
                            if (!string.IsNullOrEmpty(delegateFolderPath) && delegateFolderPath != "\\" && !delegateStructObj.FolderNames.Contains(delegateFolderPath) &&!delegatedMailboxList.Contains(row[((dmDelegate.Column)(2)).ToString()].ToString()))
                            {
                                delegateStructObj.FolderNames.Add(delegateFolderPath);
                            }
                            // These are overwritten by every row that passes the access check, so
                            // for a delegate with rows on several mailboxes the last such row sets
                            // the mailbox name.
                            delegateStructObj.UserGUID = id;
                            delegateStructObj.delegatedMailboxName = row[((dmDelegate.Column)(2)).ToString()].ToString();

                            // Delegate access seem to be set on the root folder \ Now the account doenst have restirctions on acccess. Clear the folder path)
                            if (delegateFolderPath == @"\")
                            {
                                if (delegateStructObj.FolderNames != null)
                                {
                                    delegateStructObj.FolderNames.Clear();
                                }
                                // Records the mailbox once, so later folder rows for it are
                                // refused at the check above.
                                if (!delegatedMailboxList.Contains(delegateStructObj.delegatedMailboxName))
                                {
                                    delegatedMailboxList.Add(delegateStructObj.delegatedMailboxName);
                                }
                            }
                        }
                    }
                }
            }
            return delegates;
        }

        public void refresh()
        {
        }

        /// <summary>
        /// Hashes the ASCII bytes with MD5 and writes each of the 16 bytes as two upper-case hex
        /// digits, for 32 characters: byte 0x0A becomes "0A". If hashing throws, the raw input, or
        /// "" for null, becomes the key.
        /// </summary>
        private String GetUserGuidHash(string userGuids)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                MD5 md5 = MD5.Create();
                byte[] strbytes = ASCIIEncoding.ASCII.GetBytes(userGuids);
                byte[] hash = md5.ComputeHash(strbytes);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
            }
            catch(Exception e)
            {
                sb = new StringBuilder(userGuids ?? String.Empty);
                GlobalInitializer.getLogger().logException("GetUserGuidHash", e);
            }
            return sb.ToString();
        }

    }
}
