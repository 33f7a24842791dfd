/*
 * Browse, suggestion and statistics entry points for search share one pattern: build a request for
 * the user and site mode with CreateSearchRequest, set or clear its keyword, pick the criteria
 * object with GetSearchCriteria, call init on it and then the specific browse, suggest or
 * statistics call. Overloads that take DM2ContentIndexingDataContract types convert them to the
 * DM2ContentIndexingMsg types with GenericConverter and then delegate to the Msg overloads, so the
 * logic lives in one place. Most public methods catch and log exceptions and return whatever they
 * had built, so an empty list, a null or a partially filled object can mean failure. GetStatistics
 * writes the shared baseSearchCriteria field and stamps ciServerType and engineid onto its
 * response. Suggestion results for EMAIL_FROM_STRING are cut at '|' in place before they are
 * returned.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using cvErrorMessageUtils;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.EntityManagerServiceLibrary;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using DM2WebLib;
using DM2WebDB;
using ExchangeDBConstantsDef;
using MediaAgentDataManager;
using System.Web;
using CVInfoRetrieval.CIWrapper.Solr.Solr1_3;
using com.pelvevel.biz.algorithms;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        #region Client Browse

        /// <summary>
        /// Returns the client names visible to the user by running a match-all request through the
        /// criteria object for the site mode; the type argument is only logged. An empty user name
        /// is thrown and caught here, so the caller gets an empty list, and any other failure also
        /// returns an empty list because clients is replaced only on success.
        /// </summary>
        public List<String> BrowseClients(DM2ContentIndexingMsg.BrowseEntityType type, string userName, int siteMode)
        {
            const string METHOD_NAME = "SearchImpl::BrowseClients";
            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, string.Format("Browse type:{0},userName:{1}, siteMode:{2}",type, userName, siteMode));
            List<string> clients = new List<string>();

            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is empty");

                //prepare search request
                CVSearchReq request = CreateSearchRequest(userName, siteMode, null, false, string.Empty,null );
                // "*" makes the request match everything, so the browse is not narrowed by any
                // search term.
                request.advSearchGrp.cvSearchKeyword.keyword = "*";
                clients = (GetSearchCriteria((DM2ContentIndexingMsg.SiteMode)siteMode)).BrowseClients(request);

                // Builds a comma-joined string for the debug log, with a trailing comma, e.g.
                // ["a","b"] gives "a,b,".
                string clientNames = string.Empty;
                foreach (var client in clients)
                {
                    clientNames = clientNames + client + ",";
                }
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, string.Format("Sub entities:{0}", clientNames));
            }
            catch (Exception ex)
            {
                // Swallowed here, so callers get the same empty list whether nothing matched or
                // the call failed.
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }

            return clients;
        }

        #endregion Client Browse

        #region Folder Browse

        public DM2ContentIndexingDataContract.BrowseData BrowseFolderData(string subClient, DM2ContentIndexingDataContract.BrowseEntityType type, string rootFolder, string userName, int siteMode, List<string> languages)
        {
            // Call the above private BrowseFolders
            object type_conv = GenericConverter.Convert(type, typeof(DM2ContentIndexingDataContract.BrowseEntityType), typeof(DM2ContentIndexingMsg.BrowseEntityType));
            // The Msg overload runs with its default empty delegateName, and the "as" cast gives
            // null when the converted result is not a BrowseData.
            return GenericConverter.Convert(this.BrowseFolderData(subClient, (DM2ContentIndexingMsg.BrowseEntityType)type_conv, rootFolder, userName, siteMode, languages), typeof(DM2ContentIndexingMsg.BrowseData), typeof(DM2ContentIndexingDataContract.BrowseData)) as DM2ContentIndexingDataContract.BrowseData;
        }

        /// <summary>
        /// Builds a root BrowseData with an empty folderName whose first child is the user's own
        /// folder tree and whose later children are one node per delegated mailbox. If the user has
        /// no GUID, only the user's own tree is returned; if anything throws, the root is returned
        /// with whatever children were added so far.
        /// </summary>
        public DM2ContentIndexingMsg.BrowseData BrowseFolderDataWithDelegates(string subClient, DM2ContentIndexingMsg.BrowseEntityType type, string rootFolder, string userName, int siteMode, List<string> languages)
        {
            DM2ContentIndexingMsg.BrowseData browseData = new DM2ContentIndexingMsg.BrowseData();
            try
            {
                // The user's GUID from this lookup drives the delegate lookup and is used later to
                // skip delegate entries that point back to the user.
                UserInfo userInfo = _Login.GetUserInfoObject(userName, string.Empty);
                browseData.folderName = string.Empty;
                browseData.browseData = new List<DM2ContentIndexingMsg.BrowseData>();
                // The user's own tree is added before any delegate work, so it survives a later
                // exception; it is null when BrowseFolderData caught an error of its own.
                browseData.browseData.Add(this.BrowseFolderData(subClient, type, rootFolder, userName, siteMode, languages));
                MBUserDelegateMapImpl mailDelegateMapping = new MBUserDelegateMapImpl();
                DM2ContentIndexingMsg.DataServiceResp dataServiceResp = new DM2ContentIndexingMsg.DataServiceResp();

                if (userInfo != null && !string.IsNullOrEmpty(userInfo.userGuid))
                {
                    string connnectedUsers = string.Empty;
                    // Only when this setting returns 1 are the connected user and group GUIDs
                    // passed to the delegate lookup; otherwise an empty string is passed.
                    if (SearchUtils.GetUserGroupMailboxDelegationSetting() == 1)
                    {
                        connnectedUsers = SearchUtils.GetUserAndGroupGUIDS(userName, userInfo.userGuid);
                    }
                    // Fills dataServiceResp through the ref parameter with the delegate mappings
                    // for the user's GUID.
                    mailDelegateMapping.execute(ref dataServiceResp, 0, userInfo.userGuid, connnectedUsers);
                    if (dataServiceResp != null)
                    {
                        int lastIndexOfIndexBasedMailboxDisplayNameImagewoce = -1;
                        foreach (var delegateMap in dataServiceResp.listOfDelegates)
                        {
                            DM2ContentIndexingMsg.BrowseData delegateData = new DM2ContentIndexingMsg.BrowseData();

                            if ((lastIndexOfIndexBasedMailboxDisplayNameImagewoce = delegateMap.delegateInfo.delegatedMailboxName.LastIndexOf('\u0012')) > -1)
                            {
                                delegateData.folderName = delegateMap.delegateInfo.delegatedMailboxName.Substring(lastIndexOfIndexBasedMailboxDisplayNameImagewoce + 1);
                            }
                            else if (!string.IsNullOrEmpty(delegateMap.userGUID))
                            {
                                // The comparison ignores case, so "ab-1" and "AB-1" count as the
                                // caller's own GUID and the entry is skipped, since the caller's
                                // own folders are already the first child.
                                if (string.Equals(userInfo.userGuid, delegateMap.userGUID, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    StringBuilder folderListBuilder = new StringBuilder();
                                    folderListBuilder.Append("Skipping processing folder names for the following delegate entries\n");
                                    foreach (var folderName in delegateMap.delegateInfo.folderNames)
                                    {
                                        var folderEntry = "Folder:[{0}] UserGuid:[{1}] DelegatedMailboxName:[{2}]\n";
                                        folderListBuilder.Append(string.Format(folderEntry, folderName, delegateMap.userGUID, delegateMap.delegateInfo.delegatedMailboxName));
                                    }
                                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::BrowseFolderDataWithDelegates", 1, folderListBuilder.ToString());
                                    continue;
                                }
                                // Looks up the delegate user by GUID with an empty name; the same
                                // lookup is repeated on the next line to read the address.
                                if (!string.IsNullOrEmpty(_Login.GetUserInfoObject(string.Empty, delegateMap.userGUID).smtpAddress))
                                {
                                    delegateData.folderName = _Login.GetUserInfoObject(string.Empty, delegateMap.userGUID).smtpAddress;
                                }
                                else
                                {
                                    delegateData.folderName = delegateMap.delegateInfo.delegatedMailboxName;
                                }
                            }
                            else
                            {                              
                                StringBuilder folderListBuilder = new StringBuilder();
                                folderListBuilder.Append("Could not figure out folder names for the following delegate entries\n");
                                foreach (var folderName in delegateMap.delegateInfo.folderNames)
                                {
                                    var folderEntry = "Folder:[{0}] UserGuid:[{1}] DelegatedMailboxName:[{2}]\n";
                                    folderListBuilder.Append(string.Format(folderEntry, folderName, delegateMap.userGUID, delegateMap.delegateInfo.delegatedMailboxName));
                                }
                                GlobalInitializer.getLogger().DebugLvl("SearchImpl::BrowseFolderDataWithDelegates", 1, folderListBuilder.ToString());
                                continue;

                            }
                                // The node's fullPath equals its label, so the delegate tree is
                                // rooted at the mailbox label.
                                delegateData.fullPath = delegateData.folderName;
                                List<BrowseData> browseDataList = null;
                                delegateData.browseData = new List<DM2ContentIndexingMsg.BrowseData>();

                                // A delegate with null or no folder names still gets a node below,
                                // with an empty child list.
                                if (delegateMap.delegateInfo.folderNames != null && delegateMap.delegateInfo.folderNames.Count > 0)
                                {
                                    // The flag passed to FolderStructure is true only for file
                                    // browsing; each delegated folder is added with 0 and the
                                    // mailbox label, and GetBrowseData turns the collected folders
                                    // into child nodes.
                                    FolderStructure folder = new DM2WebLib.FolderStructure(type == DM2ContentIndexingMsg.BrowseEntityType.filebrowser);
                                    foreach (string delegateFolder in delegateMap.delegateInfo.folderNames)
                                    {
                                        folder.AddFolder(delegateFolder, 0, delegateData.folderName);
                                    }
                                    browseDataList = folder.GetBrowseData();
                                    delegateData.browseData.AddRange(browseDataList);
                                }
                                // Delegate nodes are appended after the user's own tree, in the
                                // order the delegate lookup returned them.
                                browseData.browseData.Add(delegateData);
                        }
                    }
                }
                else
                {
                    // Reached when the user lookup returned null or a user with an empty GUID;
                    // only the user's own tree is returned.
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::BrowseFolderDataWithDelegates", 1, "Could not find the userGuid for user:[{0}]", userName);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::BrowseFolderDataWithDelegates", 1, "GetFolders with delagates failed for user:[{0}]", userName);
                GlobalInitializer.getLogger().logException("SearchImpl::BrowseFolderDataWithDelegates", ex);
            }
            // Dumps the whole result at log level 20, including when it is partial after an
            // exception.
            GlobalInitializer.getLogger().DebugLvl("SearchImpl::BrowseFolderDataWithDelegates", 20, GenericConverter.EncodeWrapper(browseData));
            return browseData;
        }

        /// <summary>
        /// Returns the folder tree for one sub-client and browse type, or null on an empty result
        /// or any error. A non-empty delegateName builds the request with the delegate flag set so
        /// the browse runs for that delegate, and email browsing adds request parameters. With a
        /// rootFolder the first returned node is the result; without one the returned nodes are
        /// wrapped under a new node.
        /// </summary>
        public DM2ContentIndexingMsg.BrowseData BrowseFolderData(string subClient, DM2ContentIndexingMsg.BrowseEntityType type, string rootFolder, string userName, int siteMode, List<string> languages, string delegateName = "")
        {
            const string METHOD_NAME = "SearchImpl::BrowseFolderData";
            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, string.Format("Browse type:{0}, baseEntity:{1}, userName:{2}, siteMode:{3}, delegateName:{4}", type, rootFolder, userName, siteMode, delegateName));
            DM2ContentIndexingMsg.BrowseData browseData = null;

            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is empty");

                CVSearchReq request;
                Dictionary<string, string> additionalInputParams = null;
                // For email browsing both SHOW_EMAILS_ONLY and NO_SOLR_CACHING are passed to
                // CreateSearchRequest with the value "True"; other types pass null.
                if (type == DM2ContentIndexingMsg.BrowseEntityType.emailbrowser)
                {
                    additionalInputParams = new Dictionary<string, string>
                    {
                        { "SHOW_EMAILS_ONLY",  bool.TrueString },
                        { "NO_SOLR_CACHING",  bool.TrueString },
                    };
                }

                if (!string.IsNullOrEmpty(delegateName))
                {
                    request = CreateSearchRequest(userName, siteMode, languages, true, delegateName,additionalInputParams);    
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "GetFolders Request after processing delegate : [{0}]", GenericConverter.EncodeWrapper(request));
                }
                else
                {
                    request = CreateSearchRequest(userName, siteMode, languages, false, string.Empty,additionalInputParams);
                }

                // Match-all keyword so the folder list is not narrowed by a search term.
                request.advSearchGrp.cvSearchKeyword.keyword = "*";

                string fieldName = string.Empty;
                // Browse types other than file and email leave fieldName empty.
                if (type == DM2ContentIndexingMsg.BrowseEntityType.filebrowser)
                    fieldName = "FILE_FOLDER_PATH";
                else if (type == DM2ContentIndexingMsg.BrowseEntityType.emailbrowser)
                    fieldName = "FOLDER_PATH";

                //get data from solr
                var searchImpl = GetSearchCriteria((DM2ContentIndexingMsg.SiteMode)siteMode);

                // init must run on the criteria object before its BrowseFolderData call.
                searchImpl.init(request);
                // The last argument is true only for file browsing.
                List<DM2ContentIndexingMsg.BrowseData> browseInfo = searchImpl.BrowseFolderData(subClient, request, fieldName, rootFolder, delegateName, (type == DM2ContentIndexingMsg.BrowseEntityType.filebrowser));

                if (browseInfo != null && browseInfo.Count > 0)
                {
                    // E.g. rootFolder "Inbox" returns browseInfo[0] itself; an empty rootFolder
                    // returns a wrapper with folderName "" (or null) holding all returned nodes as
                    // children.
                    if (!string.IsNullOrEmpty(rootFolder))
                    {
                        browseData = browseInfo[0];
                    }
                    else
                    {
                        browseData = new DM2ContentIndexingMsg.BrowseData();
                        browseData.folderName = rootFolder;
                        browseData.browseData = browseInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }

            return browseData;
        }

        /// <summary>
        /// Flat variant of BrowseFolderData: returns folder names under rootFolder as strings,
        /// using the "filefolder_string" or "folder_string" field, with no delegate or extra
        /// parameters; on error it returns an empty list.
        /// </summary>
        public List<string> BrowseFolders(string subClient, DM2ContentIndexingMsg.BrowseEntityType type, string rootFolder, string userName, int siteMode, List<string> languages)
        {
            const string METHOD_NAME = "SearchImpl::BrowseFolders";
            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, string.Format("Browse type:{0}, baseEntity:{1}, userName:{2}, siteMode:{3}", type, rootFolder, userName, siteMode));

            List<string> subEntities = new List<string>();
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is empty");

                //prepare search request
                CVSearchReq request = CreateSearchRequest(userName, siteMode, languages, false, string.Empty, null);
                request.advSearchGrp.cvSearchKeyword.keyword = "*";
                string fieldName = string.Empty;

                if (type == DM2ContentIndexingMsg.BrowseEntityType.filebrowser)
                    fieldName = "filefolder_string";
                else if (type == DM2ContentIndexingMsg.BrowseEntityType.emailbrowser)
                    fieldName = "folder_string";

                //get data from solr
                var searchImpl = GetSearchCriteria((DM2ContentIndexingMsg.SiteMode)siteMode);

                searchImpl.init(request);
                // Other browse types reach BrowseFolder with an empty fieldName.
                subEntities = searchImpl.BrowseFolder(subClient, request, fieldName, rootFolder);

                // Comma-joined copy used only for the debug log below.
                string ss = string.Empty;
                foreach (var subEntity in subEntities)
                {
                    ss = ss + subEntity + ",";
                }
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, string.Format("Sub entities:{0}", ss));
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME , ex);
            }

            return subEntities;
        }

        #endregion Folder Browse

        #region Search Suggestion

        public List<string> SearchSuggestions(string fieldName, string prefix, DM2ContentIndexingDataContract.CVSearchReq searchReq)
        {
            object searchReq_conv = GenericConverter.Convert(searchReq, typeof(DM2ContentIndexingDataContract.CVSearchReq), typeof(DM2ContentIndexingMsg.CVSearchReq));
            // Suggestions for fieldName from a data-contract request, with findAny false; the ?.
            // returns null only if the inner call returns null.
            return SearchSuggestions(fieldName, prefix, (DM2ContentIndexingMsg.CVSearchReq)searchReq_conv, false)?.suggestedStrings;
        }

        public List<string> SearchSuggestions(string fieldName, string prefix, DM2ContentIndexingMsg.CVSearchReq request)
        {
            // No try/catch here, so exceptions from the core overload reach the caller.
            return SearchSuggestions(fieldName, prefix, request, false)?.suggestedStrings;
        }

        /// <summary>
        /// Free-text keyword suggestion: the text before the last space becomes the query keyword
        /// and only the last word is completed. E.g. "budget rep" gives keyword "budget" and prefix
        /// "rep"; "budget " gives keyword "budget" and an empty prefix; "rep" gives an empty
        /// keyword and prefix "rep". The split runs before the try, so a null prefix throws to the
        /// caller; later errors are logged and an empty list is returned.
        /// </summary>
        public List<string> SearchSuggestions(string prefix, string userName, int siteMode, List<string> languages, string cloudID, int? subclient=null)
        {
            const string METHOD_NAME = "SearchImpl::SearchSuggestions";
            List<string> suggestedStrings = new List<string>();
            var originalPrefix = prefix;
            if(GlobalInitializer.getLogger().GetLogLevel() >= 4)
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Received request for suggestion of:{0} UserName:{1}", new object[] { originalPrefix, userName });
            }
            var prefixText = string.Empty;
            if (prefix.Contains(' '))
            {
                if (prefix.EndsWith(" "))
                {
                    prefixText = prefix.TrimEnd();
                    prefix = "";
                }
                else
                {
                    var lastIndexOfSpace = prefix.LastIndexOf(' ');
                    prefixText = prefix.Substring(0, lastIndexOfSpace);
                    prefix = prefix.Substring(lastIndexOfSpace + 1);
                }

            }
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is empty");

                //prepare search request

                int? cloudIDInt = null;
                // A non-numeric cloudID makes Convert.ToInt32 throw, which the catch turns into an
                // empty result.
                if(!string.IsNullOrEmpty(cloudID))
                    cloudIDInt = Convert.ToInt32(cloudID);

                CVSearchReq request = CreateSearchRequest(userName, siteMode, languages, false, string.Empty, null, subclient, cloudIDInt);

                // When the first CI server of the request is in cloud mode, suggestions are not
                // attempted and the empty list is returned.
                if (request.listOfCIServer?.Count > 0 && AnalyticsEngineImpl.IsCloudMode(request.listOfCIServer[0].cloudID))
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Suggestions feature not supported for cloud mode search server.");
                    return suggestedStrings;
                }

                request.advSearchGrp.cvSearchKeyword.keyword = prefixText;
                List<string> suggestions = new List<string>();

                //get data from solr
                var searchImpl = GetSearchCriteria((DM2ContentIndexingMsg.SiteMode)siteMode);
                searchImpl.init(request);
                // The field name is null and findAny is false; the "as" cast gives null if the
                // result is not a List<string>.
                suggestions = searchImpl.SearchSuggestions(null, request, prefix, false) as List<string>;
                // Suggestions that repeat one of the leading words, compared in lower case, are
                // dropped, and the rest are prefixed with the leading text. E.g. prefixText
                // "Budget report" with suggestions ["report","review"] gives espresso
                // ["budget","report"] and the single result "Budget report review".
                if (suggestions != null && suggestions.Count > 0 && !string.IsNullOrEmpty(prefixText) && prefixText != "*")
                {
                    List<string> espresso = prefixText.ToLower().Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries).ToList();
                    foreach (string suggestion in suggestions)
                    {
                        if(!espresso.Contains(suggestion.ToLower()))
                             suggestedStrings.Add(prefixText + " "+ suggestion);
                    }
                }
                else
                {
                    // With no leading text, a "*" keyword or no suggestions the raw list is
                    // returned, which is null when the cast above failed.
                    suggestedStrings = suggestions;
                }

                // The log string is built only at level 4 or above.
                if (GlobalInitializer.getLogger().GetLogLevel() >= 4)
                {
                    if (suggestedStrings != null && suggestedStrings.Count > 0)
                    {
                        var suggestionString = string.Empty;
                        foreach (var suggestion in suggestedStrings)
                        {
                            suggestionString = suggestionString + suggestion + ",";
                        }
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Suggestions for {0}:{1}", new object[] { originalPrefix, suggestionString });
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "No suggestion found for {0}", new object[] { originalPrefix });
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }

            return suggestedStrings;
        }

        public List<string> SearchSuggestions(string fieldName, string prefix, string userName, int siteMode, List<string> languages, string cloudID)
        {
            // Wrapper with findAny false and no subclient; it returns null when the core call
            // caught an exception.
            return SearchSuggestions(fieldName, prefix, userName, siteMode, languages, cloudID,false, null)?.suggestedStrings;
        }

        /// <summary>
        /// Suggestions for one field with the request limited to files or emails according to the
        /// field's facet group; FileSystemOnlyFacets is checked before EmailOnlyFacets.
        /// isNewRequest is true only when such a parameter is added. Returns null if anything
        /// throws, including a non-numeric cloudID.
        /// </summary>
        public DM2ContentIndexingMsg.KeywordSuggestion SearchSuggestions(string fieldName, string prefix, string userName, int siteMode, List<string> languages, string cloudID, bool findAny,int? subclient)
        {
            const string METHOD_NAME = "SearchImpl::SearchSuggestions";
            DM2ContentIndexingMsg.KeywordSuggestion suggestion = null;
            if(GlobalInitializer.getLogger().GetLogLevel() >= 4)
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Received request for suggestion of:{0} field:{1} UserName:{2} siteMode:{3} cloudID:{4}", new object[] { prefix, fieldName, userName, siteMode, cloudID });
            }
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is empty");

                //prepare search request
                int? cloudIDInt = null;
                if (!string.IsNullOrEmpty(cloudID))
                    cloudIDInt = Convert.ToInt32(cloudID);

                string showOnly = null;
                if (Pelvevel.InfoRetrieval.Constants.IProfileFields.FileSystemOnlyFacets.Contains(fieldName))
                {
                    showOnly = "SHOW_FILES_ONLY";
                } 
                else if (Pelvevel.InfoRetrieval.Constants.IProfileFields.EmailOnlyFacets.Contains(fieldName))
                {
                    showOnly = "SHOW_EMAILS_ONLY";
                }

                // showOnly is null here for fields in neither facet group, and the log then shows
                // an empty parameter.
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 10, "Suggestion for field [" + fieldName + "]. Adding query parameter :[" + showOnly + "]");
                Dictionary<string, string> additionalInputParams = null;
                bool isNewRequest = false;
                if (!string.IsNullOrEmpty(showOnly))
                {
                    additionalInputParams = new Dictionary<string, string>();
                    // The chosen key is set to "True", e.g. a field in EmailOnlyFacets gives {
                    // SHOW_EMAILS_ONLY: "True" }.
                    additionalInputParams[showOnly] = bool.TrueString;
                    isNewRequest = true;
                }


                CVSearchReq request = CreateSearchRequest(userName, siteMode, languages, isNewRequest, string.Empty,additionalInputParams, subclient, cloudIDInt);
                // The keyword is cleared so that the results depend on the field and prefix, not
                // on a search term.
                request.advSearchGrp.cvSearchKeyword.keyword = string.Empty;

                suggestion = SearchSuggestions(fieldName, prefix, request, findAny);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }

            return suggestion;
        }

        public DM2ContentIndexingMsg.KeywordSuggestion SearchSuggestions(string fieldName, string prefix, DM2ContentIndexingDataContract.CVSearchReq searchReq, bool findAny)
        {
            object searchReq_conv = GenericConverter.Convert(searchReq, typeof(DM2ContentIndexingDataContract.CVSearchReq), typeof(DM2ContentIndexingMsg.CVSearchReq));
            // Data-contract overload: converts the request and runs the core overload below.
            return SearchSuggestions(fieldName, prefix, (DM2ContentIndexingMsg.CVSearchReq)searchReq_conv, findAny);
        }

        /// <summary>
        /// Core suggestion call: adjusts the request in place with ReplaceSearchUserInfo and
        /// ensureCIServer, normalizes the prefix for some fields, queries the criteria object and
        /// shapes the reply. Without findAny the reply carries suggestedStrings (from a
        /// List&lt;string&gt;); with findAny it carries suggestionInfos built from a
        /// Dictionary&lt;string,int&gt; of string to count.
        /// </summary>
        public DM2ContentIndexingMsg.KeywordSuggestion SearchSuggestions(string fieldName, string prefix, DM2ContentIndexingMsg.CVSearchReq request, bool findAny)
        {
            SearchUtils.ReplaceSearchUserInfo(request);
            ensureCIServer(request);
            // Case is adjusted only for a non-empty prefix when findAny is false: EXT_NAME is
            // lower-cased ("PDF" to "pdf"), the listed name and folder fields get an upper-case
            // first letter ("john" to "John"), and other fields are left as typed.
            if (!findAny && !string.IsNullOrEmpty(prefix))
            {
                switch (fieldName)
                {
                    case "EXT_NAME":
                        prefix = prefix.ToLower();
                        break;

                    case "CUSTODIAN_NAME":
                    case "FROM_DISPLAY":
                    case "EMAIL_FROM_STRING": 
                    case "TO_DISPLAY":
                    case "CC_DISPLAY":
                    case "BCC_DISPLAY":
                    case "FOLDER_PATH":
                    case "FOLDER":

                        // Only the first character changes; "jOHN" becomes "JOHN".
                        prefix = char.ToUpper(prefix[0]).ToString() + prefix.Substring(1);
                        break;


                }

            }

            //get data from solr
            var searchImpl = GetSearchCriteria(request.mode);
            searchImpl.init(request);
            object result = searchImpl.SearchSuggestions(fieldName, request, prefix, findAny);
            // Edits the result in place, so the '|' trimming shows up in the lists copied into the
            // reply below.
            ProcessSuggestionResponse(fieldName, result);

            var keywordSuggestion = new DM2ContentIndexingMsg.KeywordSuggestion();
            if (!findAny)
            {
                keywordSuggestion.suggestedStrings = result as List<string>;
            }
            else
            {
                // A null result under findAny leaves suggestionInfos null rather than empty.
                if(result != null)
                {
                    keywordSuggestion.suggestionInfos = new List<SuggestionInfo>();
                    foreach (var item in result as System.Collections.Generic.Dictionary<string, int>)
                    {
                        keywordSuggestion.suggestionInfos.Add(new SuggestionInfo { suggestionStr = item.Key, count = item.Value });
                    }
                }
                
            }
            return keywordSuggestion;
        }

        /// <summary>
        /// For EMAIL_FROM_STRING only, cuts each suggestion at its first '|' and keeps the part
        /// before it, e.g. "A|B" becomes "A"; a list is edited item by item and a dictionary is
        /// rebuilt. Other fields and null results are left untouched.
        /// </summary>
        protected void ProcessSuggestionResponse(string fieldName, object result)
        {
            if(result != null)
            {
                var lstResult = result as List<string>;
                if(lstResult != null)
                {
                    if (fieldName == "EMAIL_FROM_STRING")
                    {
                        for (var i = 0; i < lstResult.Count; i++)
                        {
                            var temp = lstResult[i].Split('|');
                            lstResult[i] = temp[0];
                        }
                    }
                }
                else
                {
                    var dictSuggestion = result as Dictionary<string, int>;
                    if(dictSuggestion != null)
                    {
                        if(fieldName == "EMAIL_FROM_STRING")
                        {
                            // Keys and values are copied before Clear because the Keys and Values
                            // collections are live views; both enumerate in the same order, so
                            // index i pairs each key with its own count.
                            var keys = dictSuggestion.Keys.ToList();
                            var values = dictSuggestion.Values.ToList();

                            dictSuggestion.Clear();
                            for (var i = 0; i < keys.Count; i++)
                            {
                                var temp = keys[i].Split('|');
                                // Keys that collapse to the same text keep the count of the later
                                // one, e.g. {"A|1":3,"A|2":5} becomes {"A":5}.
                                dictSuggestion[temp[0]] = values[i];
                            }
                        }
                    }
                }
            }
        }

        #endregion Search Suggestion

        #region Client Files/Emails Stats

        /// <summary>
        /// Runs statistics for a request after prepareForSearch succeeds, storing the criteria
        /// object in the shared baseSearchCriteria field before init and the call. A failed
        /// preparation returns error 3008; server start-up failures become 3011 with the failing
        /// host names, and the no-associated-clients case becomes 3013. Other exceptions propagate
        /// after the finally block.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp GetStatistics(DM2ContentIndexingMsg.CVSearchReq searchReq)
        {
            DM2ContentIndexingMsg.CVSearchResp cvSearchResponse = new DM2ContentIndexingMsg.CVSearchResp();
            List<Error> errorResponseList = new List<Error>();

            try
            {
                if (prepareForSearch(searchReq) == true)
                {
                    if(VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl::GetStatistics", 5, "Stats Request after processing : [{0}]", GenericConverter.EncodeWrapper(searchReq));
                    baseSearchCriteria = GetSearchCriteria(searchReq.mode);
                    baseSearchCriteria.init(searchReq);
                    cvSearchResponse = baseSearchCriteria.GetStatistics( searchReq );
                }
                else
                {
                    errorResponseList.Add(GenericConverter.AddMsgError(3008, "Search preparation failed", "SearchImpl::GetStatistics"));
                }

                // The list is never null; it holds an entry only on the preparation-failure path,
                // and that entry replaces any errList on the response.
                if (errorResponseList != null && errorResponseList.Count > 0)
                {
                    if (cvSearchResponse == null)
                        cvSearchResponse = new DM2ContentIndexingMsg.CVSearchResp();
                    cvSearchResponse.errList = errorResponseList;
                }
                return cvSearchResponse;
            }
            catch(Pelvevel.InfoRetrieval.SolrServerInitializationFailedException initException)
            {
                this.AddSearchResponseError(string.Join(",",initException.GetFailedSolrHostnames()), 3011 , cvSearchResponse);
            }
            catch(Pelvevel.InfoRetrieval.NoAssociatedClientsException)
            {
                this.AddSearchResponseError(string.Empty , 3013 , cvSearchResponse);
            }
            finally
            {
                // Runs on every path, so even error responses carry the current engine type and
                // engine id.
                cvSearchResponse.currCIEngineType = ciServerType;
                cvSearchResponse.engineid = engineid;
            }
            
            return cvSearchResponse;
        }

        /// <summary>
        /// Pages through the emails in one folder: strips surrounding quotes from the DN, builds
        /// the user info and mode, adds an email filter of FOLDER_PATH equal to folder, sets the
        /// page size and offset, and runs the general Search. rows is cast to uint, so -1 becomes
        /// 4294967295.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp GetDataForFolder(string userDN, int mode, string folder, int start, int rows)
        {
            CVSearchReq req = new CVSearchReq();
            // Trim removes only leading and trailing '"' characters; quotes inside the DN stay.
            userDN = userDN.Trim(new char[]{'"'});
            req.userInformation = GenericConverter.GetUserInfoFromDNName(userDN);
            req.mode = (DM2ContentIndexingMsg.SiteMode)mode;
            List<string> folders = new List<string>();
            folders.Add(folder);
            CreateSearchRequest(BrowseEntityType.emailbrowser, "FOLDER_PATH", folders, ref req);
            req.searchProcessingInfo = new SearchProcessingInfo();
            req.searchProcessingInfo.pageSize = (uint)rows;
            req.searchProcessingInfo.resultOffset = start;
            return Search(req);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Appends one AND group whose single filter matches fieldName against all the given
        /// values, to fileFilter for file browsing or emailFilter for email browsing; existing
        /// groups are kept. Missing req, advSearchGrp or filter lists are created, and ref lets a
        /// new request reach the caller. Other browse types build the group but attach it nowhere.
        /// </summary>
        private void CreateSearchRequest(BrowseEntityType browseEntityType, string fieldName, List<string> values, ref CVSearchReq req)
        {
            if (req == null)
                req = new CVSearchReq();
            if (req.advSearchGrp == null)
                req.advSearchGrp = new CvAdvancedSearchGroup();
            CVSearchGroup filterGrp = new DM2ContentIndexingMsg.CVSearchGroup();
            filterGrp.interGroupOP = IRBooleanOperator.logAND;
            filterGrp.filter = new CVSearchFilter();
            filterGrp.filter.filters = new List<DM2ContentIndexingMsg.FieldValue>();
            FieldValue fv = new FieldValue();
            fv.field = fieldName;
            fv.fieldValues = new Value();
            fv.fieldValues.values = values;
            filterGrp.filter.filters.Add(fv);

            if (browseEntityType == BrowseEntityType.filebrowser)
            {
                if (req.advSearchGrp.fileFilter == null)
                    req.advSearchGrp.fileFilter = new List<CVSearchGroup>();
                req.advSearchGrp.fileFilter.Add(filterGrp);
            }
            else if (browseEntityType == BrowseEntityType.emailbrowser)
            {
                if (req.advSearchGrp.emailFilter == null)
                    req.advSearchGrp.emailFilter = new List<CVSearchGroup>();
                req.advSearchGrp.emailFilter.Add(filterGrp);
            }
        }

        /// <summary>
        /// Email folder tree for a login across all sub-clients ("*"), with surrounding quotes
        /// stripped from the login and delegate names; a null delegateName fails at Trim and is not
        /// caught here.
        /// </summary>
        public DM2ContentIndexingMsg.BrowseData GetFolders(string loginName, int mode,string rootFolder, string delegateName = "")
        {
            loginName = loginName.Trim(new char[] { '"' });
            delegateName = delegateName.Trim(new char[] { '"' });
            return this.BrowseFolderData("*", BrowseEntityType.emailbrowser, rootFolder, loginName, mode, null, delegateName);
        }

        /// <summary>
        /// Returns the latest backup metadata for the given GUIDs from the index servers of a
        /// sub-client or cloud. Invalid input or any other error is logged and returns a response
        /// carrying error 3008 with "Search failed."
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp FetchLatestBackupMetadata(int apid, List<string> turboGuids, List<string> fields, int cloudId = 0, uint rowCount = 0)
        {
            const string METHOD_NAME = "SearchImpl:FetchLatestBackupMetadata";
            DM2ContentIndexingMsg.CVSearchResp cvSearchResponse = new DM2ContentIndexingMsg.CVSearchResp();
            try
            {
                // E.g. apid 0 with cloudId 0 is rejected; apid 0 with cloudId 5 is accepted.
                if (apid == 0 && cloudId <= 0)
                {
                    throw new ArgumentException("Either sub clientId or cloudId must be supplied.");
                }
                // A null fields list makes the Contains checks below throw, which the catch turns
                // into the 3008 response.
                if (turboGuids == null || turboGuids.Count == 0)
                {
                    throw new ArgumentException("At-least one turboGuid must supplied in the input.");
                }
                // Each pair is matched under either spelling, so fields ["afid","LATEST_AFILEID"]
                // are rejected just like ["AFILEID","extafid"].
                if (fields.Contains("AFILEID") || fields.Contains("afid")) // afid
                {
                    if (fields.Contains("LATEST_AFILEID") || fields.Contains("extafid")) //extafid
                    {
                        throw new ArgumentException("Request for both old afid or latest afid in the same call is not supported");
                    }
                }
                if (fields.Contains("AFILEOFFSET") || fields.Contains("afof")) //afof
                {
                    if (fields.Contains("LATEST_AFILEOFFSET") || fields.Contains("extafof")) //extafof
                    {
                        throw new ArgumentException("Request for both old afof or latest afof in the same call is not supported");
                    }
                }
                // A positive cloudId takes precedence; otherwise the cloud is looked up from the
                // sub-client.
                var cloudID = cloudId > 0 ? cloudId : new dmFastServer().getCloudIdForSubClient(apid);
                SolrComplianceSearchCriteria ciWrapper = new SolrComplianceSearchCriteria();
                List<CIServer> lstServers;

                // Sub-clients of app type 137 get their servers by the "Exchange Index" role; all
                // others use every CI server of the cloud.
                if(new dmClient().GetAppTypeForSubClient(apid) == 137)
                {
                    lstServers = new dmFastServer().getEngineInfoByRole(apid, "Exchange Index", "", cloudID);
                }
                else
                {
                    lstServers = CIServerImpl.getCIServersByCloudId(cloudID);
                }
                
                cvSearchResponse = ciWrapper.FetchLatestBackupMetadata(lstServers, turboGuids, fields, rowCount);
            }
            catch(Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                this.AddSearchResponseError("Search failed.", 3008, cvSearchResponse);
                return cvSearchResponse;
            }
            return cvSearchResponse;
        }
        #endregion // Private methods
        /// <summary>
        /// Returns a server list with a single entry, of type ES_INDEX and with its GUID taken from
        /// the INDEX_ROUTING_KEY parameter, when that key is present; a null dictionary or a
        /// missing key returns null.
        /// </summary>
        protected DM2ContentIndexingMsg.CIServers GetInputServers(Dictionary<string, string> additionalParams)
        {
            DM2ContentIndexingMsg.CIServers cIServers = null;
            if (additionalParams?.ContainsKey("INDEX_ROUTING_KEY") == true)
            {
                cIServers = new DM2ContentIndexingMsg.CIServers
                {
                    listOfCIServer = new List<CIServer>
                    {
                        new CIServer
                        {
                            // The search-server enum value is cast to int and then to EntityType,
                            // so both enums must share that number.
                            entityType = (EntityType)(int)enSearchServerType.ES_INDEX,
                            entityGUID = additionalParams["INDEX_ROUTING_KEY"]
                        }
                    }
                };
            }

            return cIServers;
        }
    }
}
