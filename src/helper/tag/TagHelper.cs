/*
 * Fetches tags for containers, gives each tag a display full name and attribute flags, and keeps a
 * cached list of tag ids for each user. GetTagIDListForUser checks the cache and, on a miss, calls
 * GetTagsFromUserInfo. That method gets the user's spotlight containers, converts them to the
 * message contract and passes them to GetTags. GetTags calls dmTagging.getTagInfo and rewrites
 * every returned tag through getTagFullName and GetAttributeFlag. Failures come back as entries in
 * errList rather than as exceptions, and each fetched tag is also stored in the shared
 * TagNameUtil.TagNames map.
 */
using com.pelvevel.biz.DBHelper;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.legacy.DM2SolrTask;
using com.pelvevel.biz.transformers;
using CV_Logger.PelvevelLogger;
using DM2ContentIndexing;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2Search;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.DM2ContentIndexing.Controller;
using DM2WebLib.DM2DataBase;
using DM2WebLib.DM2Sql;
using DM2WebLib.DM2Web;
using DM2WebLib.DM2WebApp;
using DM2WebLib.Download;
using DM2WebLib.LocString;
using DM2WebLib.Messaging;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using MSCore2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;
using com.pelvevel.biz.legacy.guimsg;
using com.pelvevel.biz.extensions;
using com.pelvevel.biz.common;
using ContainerTags = DM2ContentIndexingMsg.ContainerTags;
using DM2EntityType = DM2ContentIndexingDataContract.DM2EntityType;
using Error = DM2ContentIndexingMsg.Error;
using GetTagsResp = DM2ContentIndexingMsg.GetTagsResp;
using Tag = DM2ContentIndexingMsg.Tag;

namespace com.pelvevel.biz.helper.tag
{
    public class TagHelper
    {
        /// <summary>
        /// Read once when the instance is created, so a later change to the log level does not
        /// reach an existing instance. It gates the serialized response dump in
        /// GetTagsFromUserInfo.
        /// </summary>
        private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= CVLogger.LogLevel.VERBOSE;
        /// <summary>
        /// Ids are joined with this separator before caching. Any other separator a caller asks for
        /// is turned into a comma on return.
        /// </summary>
        private static readonly string DefaultSeparator = ";";
        public DM2ContentIndexingMsg.GetTagsResp GetTags(DM2ContentIndexingMsg.GetTagsReq req)
        {
            GetTagsResp resp = new GetTagsResp();
            resp.errList = new List<Error>();
            resp.containerTags = new List<DM2ContentIndexingMsg.ContainerTags>();
            GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTags", CVLogger.LogLevel.MEDIUM, "Request received..");
            try
            {
                // A null request gets error 1001. A null response from getTagInfo returns the
                // empty prepared resp with no error entry.
                if (req != null)
                {
                    if (!string.IsNullOrEmpty(req.domainName) && !string.IsNullOrEmpty(req.userName))
                    {
                        req.userName = req.domainName + "\\" + req.userName;
                    }
                    // Forced to false so getTagInfo can return a GetTagsResp object, which the
                    // branches below expect.
                    req.isTableOutput = false;
                    dmTagging dm2 = new dmTagging();
                    Object response = dm2.getTagInfo(req, true);
                    if (response != null)
                    {
                        if (response is DM2ContentIndexingMsg.GetTagsResp)
                        {
                            // From here on, errList and containerTags come from getTagInfo and may
                            // be null, which is why both catch blocks recreate errList.
                            resp = response as DM2ContentIndexingMsg.GetTagsResp;
                            if (resp.containerTags != null && resp.containerTags.Count > 0)
                            {
                                foreach (ContainerTags containerTag in resp.containerTags)
                                {
                                    string containerName = string.Empty;
                                    string ownerName = string.Empty;
                                    if (containerTag.container != null)
                                    {
                                        containerName = containerTag.container.containerName;
                                        if (containerTag.container.ownerInfo != null)
                                        {
                                            // The owner's alias wins over the user name whenever
                                            // it is set.
                                            if (string.IsNullOrEmpty(containerTag.container.ownerInfo.aliasName))
                                            {
                                                ownerName = containerTag.container.ownerInfo.userName;
                                            }
                                            else
                                            {
                                                ownerName = containerTag.container.ownerInfo.aliasName;
                                            }
                                        }
                                    }
                                    if (containerTag.tags != null && containerTag.tags.Count > 0)
                                    {
                                        foreach (Tag tag in containerTag.tags)
                                        {
                                            tag.fullName = TagHelper.getTagFullName(ownerName, containerName, tag.name);
                                            tag.attribute = GetAttributeFlag(tag.flags);
                                        }
                                    }
                                }
                            }
                        }
                        else if (response is CVGuiMsg.GenericResp)
                        {
                            // resp was not replaced in this branch, so the error goes into the
                            // prepared list.
                            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                            error.errorCode = (response as CVGuiMsg.GenericResp).errorCode;
                            error.errLogMessage = (response as CVGuiMsg.GenericResp).errorMessage;
                            resp.errList.Add(error);
                            GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTags", CVLogger.LogLevel.LIGHT_DEBUG, error.errLogMessage);
                        }
                        else
                        {
                            // Any other response type leaves resp empty and adds no error entry.
                            GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTags", CVLogger.LogLevel.LIGHT_DEBUG, "Invalid response...");
                        }
                    }
                }
                else
                {
                    Error error = new Error();
                    error.errorCode = 1001;
                    error.errLogMessage = "Invalid Input or input is null";
                    resp.errList.Add(error);
                    GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTags", CVLogger.LogLevel.LIGHT_DEBUG, error.errLogMessage);
                }
            }
            catch (SqlException ex)
            {
                // SqlException is caught before the general handler so SQL failures get code 9000
                // instead of 3500.
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                error.errLogMessage = string.Format("Error:[{0}], StackTrace:[{1}]", ex.Errors, ex.StackTrace);
                error.errorCode = 9000;
                if (resp.errList == null)
                {
                    resp.errList = new List<Error>();
                }
                resp.errList.Add(error);
                GlobalInitializer.getLogger().logException("TagHelper:GetTags", ex);
            }
            catch (Exception ex)
            {
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                error.errLogMessage = ex.StackTrace;
                error.errorCode = 3500;
                if (resp.errList == null)
                {
                    resp.errList = new List<Error>();
                }
                resp.errList.Add(error);
                GlobalInitializer.getLogger().logException("TagHelper:GetTags", ex);
            }
            GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTags", CVLogger.LogLevel.MEDIUM, "Response Sent..");
            return resp;

        }

        /// <summary>
        /// Builds the name by prefixing the container and then, optionally, the user. The setting
        /// defaults to true, so the user part is added only when IgnoreUserNameInTag is explicitly
        /// false. On an exception it logs and returns whatever has been built so far.
        /// </summary>
        public static string getTagFullName(string userName, string tagSetName, string tagName)
        {
            string ClassName = "TagHelper::getTagFullName";
            try
            {
                if (!string.IsNullOrEmpty(tagSetName))
                {
                    tagName = string.Format("{0}\\{1}", tagSetName, tagName);
                }
                if (!string.IsNullOrEmpty(userName) && !dmSetting.GetSettingBoolValue("IgnoreUserNameInTag", true))
                {
                    if (userName.Contains('\\'))
                    {
                        string[] userParts = userName.Split('\\');
                        if (userParts.Count() > 1)
                        {
                            userName = string.Format("{0}@{1}", userParts[1], userParts[0]);
                        }
                    }

                    tagName = string.Format("{0}\\{1}", userName, tagName);
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(ClassName, ex);
            }

            return tagName;
        }
        
        public string GetTagIDListForUser(string userGuid)
        {
            // Uses the cache's own separator, so the stored string comes back unchanged.
            return this.GetTagIDListForUser(userGuid, DefaultSeparator);
        }

        public string GetTagIDListForUser(string userGuid, string separator)
        {
            // The cached count is kept per user under "TAG_COUNT", and a missing entry converts to
            // 0. IsTagsCacheValid receives it by ref and may update it, and that value is written
            // back below.
            int cachedTagCount = Convert.ToInt32(CacheImpl.Get("TAG_COUNT", userGuid));
            string userTagIDs = string.Empty;
            string userTagsKey = CacheKeyHelper.BuildUserTagsKey(userGuid);
            bool isTagsCacheValid = new dmTagging().IsTagsCacheValid(ref cachedTagCount);
            object cachedUserTags = CacheImpl.Get(userTagsKey, CacheImpl.CacheEntity.USER_TAGS);
            // An invalid cache sets userTagIDs to null and forces a refetch, even when cached ids
            // exist.
            userTagIDs = isTagsCacheValid ? (string)cachedUserTags : null;

            if (cachedUserTags != null)
            {
                GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagIDListForUser", CVLogger.LogLevel.DETAILED_DEBUG, "Cached tags found. Cache Status: [{0}]", isTagsCacheValid ? "Valid" : "Invalid");
            }

            if (!isTagsCacheValid || cachedUserTags == null)
            {
                // The count is refreshed whenever the id cache is invalid or absent, so the next
                // validity check compares against the current value.
                CacheImpl.AddToCustomEntity("TAG_COUNT", cachedTagCount, userGuid);
            }

            // An empty cached string also triggers a refetch, just like a null one.
            if (string.IsNullOrEmpty(userTagIDs))
            {
                DM2ContentIndexingMsg.GetTagsResp tagCachedInfo = this.GetTagsFromUserInfo(userGuid);
                List<string> tagIdList = new List<string>();
                if (tagCachedInfo != null)
                {
                    if (tagCachedInfo.containerTags != null)
                    {
                        foreach (var ctag in tagCachedInfo.containerTags)
                        {
                            if (ctag != null && ctag.tags != null)
                            {
                                foreach (var tag in ctag.tags)
                                {
                                    if (tag != null)
                                    {
                                        // Overwrites any existing entry with the same id in the
                                        // shared name map.
                                        TagNameUtil.TagNames[tag.id] = tag;
                                        tagIdList.Add(tag.id);
                                    }
                                }
                            }
                            else if (ctag == null)
                            {
                                GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagIDListForUser", CVLogger.LogLevel.VERBOSE, "Found NULL ContainerTags entry. Skipping current list and moving on.");
                            }
                            else if (ctag.tags == null)
                            {
                                GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagIDListForUser", CVLogger.LogLevel.VERBOSE, "Found List of Tag NULL. Skipping current list and moving on.");
                            }
                        }
                    }
                }

                // An empty result is not cached, so the next call fetches again and this call
                // returns the null or empty value.
                if (tagIdList.Count > 0)
                {
                    userTagIDs = string.Join(DefaultSeparator, tagIdList);
                    // Any old entry is removed before the new string is stored with an expiry
                    // under the user's key.
                    CacheImpl.Remove(userTagsKey);
                    CacheImpl.AddWithExpiry(userTagsKey, userTagIDs, CacheImpl.CacheEntity.USER_TAGS);
                }
            }

            // Any separator other than ";" produces commas. For example, "|" returns "a,b", not
            // "a|b".
            if (!DefaultSeparator.Equals(separator))
            {
                // The null-conditional keeps a null result null instead of throwing.
                return userTagIDs?.Replace(DefaultSeparator, ",");
            }
            
            return userTagIDs;
        }

        /// <summary>
        /// Resolves the user's spotlight containers and fetches all of their tags through GetTags.
        /// It always returns a response object, with errors gathered locally and added to its
        /// errList at the end.
        /// </summary>
        public GetTagsResp GetTagsFromUserInfo(string userGuid)
        {
            GetTagsResp resp = new GetTagsResp();
            List<Error> errorList = new List<Error>();
            GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagsFromUserInfo", CVLogger.LogLevel.MEDIUM, "Request received..");
            try
            {
                GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagsFromUserInfo", CVLogger.LogLevel.VERBOSE, "Request: [{0}]", userGuid);
                global::com.pelvevel.biz.container.ContainerManagement container = new global::com.pelvevel.biz.container.ContainerManagement();
                DM2ContentIndexingDataContract.GetContainersReq contReq = new DM2ContentIndexingDataContract.GetContainersReq();
                contReq.entityType = DM2EntityType.DM2_ENTITY_TYPE_SPOTLIGHT;
                contReq.userGuid = userGuid;
                contReq.getContainerOptions = DM2GetEntityOptions.DM2_GET_ENTITY_OPTION_DEFAULT;

                DM2ContentIndexingDataContract.GetContainersResp cvResp = container.getContainers(contReq);

                // With no containers, resp stays an empty GetTagsResp with no error entry.
                if (cvResp != null && cvResp.containers != null && cvResp.containers.Count > 0)
                {
                    Type targetType = typeof(DM2ContentIndexingMsg.GetContainersResp);
                    // Maps the data-contract response onto the message type that
                    // GetTagsReq.containers expects.
                    var tgrtResponse = GenericConverter.Convert(cvResp, typeof(DM2ContentIndexingDataContract.GetContainersResp), targetType);
                    if (tgrtResponse != null && tgrtResponse is DM2ContentIndexingMsg.GetContainersResp)
                    {                        
                        DM2ContentIndexingMsg.GetTagsReq req = new DM2ContentIndexingMsg.GetTagsReq();
                        req.containers = (tgrtResponse as DM2ContentIndexingMsg.GetContainersResp).containers;
                        req.userGuid = userGuid;
                        req.attribute = new DM2ContentIndexingMsg.AttributeFlag();
                        // Asks for tags of every attribute kind rather than filtering by flag.
                        req.attribute.all = true;                        
                        req.isTableOutput = false;
                        resp = GetTags(req);
                        if (resp == null)
                        {
                            resp = new GetTagsResp();
                            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                            error.errLogMessage = "Response returned null from GetTags()..";
                            error.errorCode = 3500;
                            errorList.Add(error);
                            GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagsFromUserInfo", CVLogger.LogLevel.DETAILED_DEBUG, error.errLogMessage);
                        }
                    }
                    else
                    {
                        // A failed conversion is only logged; no error is added to the response.
                        GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagsFromUserInfo", CVLogger.LogLevel.NONE, "ContainerResponse conversion failed...");
                    }
                }
            }
            catch (Exception ex)
            {
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                error.errLogMessage = ex.StackTrace;
                error.errorCode = 3500;
                errorList.Add(error);
                GlobalInitializer.getLogger().logException("TagHelper:GetTagsFromUserInfo", ex);
            }
            if (resp == null)
            {
                resp = new GetTagsResp();
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                error.errLogMessage = "Response returned null . Unknoen reaseom";
                error.errorCode = 3500;
                errorList.Add(error);
                GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagsFromUserInfo", CVLogger.LogLevel.DETAILED_DEBUG, error.errLogMessage);
            }
            if (errorList != null && errorList.Count > 0)
            {
                // resp may come from GetTags with a null errList, so a list is created first.
                if (resp.errList == null)
                {
                    resp.errList = new List<Error>();
                }
                resp.errList.AddRange(errorList);
            }
            // The response is serialized only at verbose level, because encoding the whole object
            // costs time.
            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("TagHelper:GetTagsFromUserInfo", CVLogger.LogLevel.VERBOSE, "Response : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(resp));
            }
            return resp;

        }
        /// <summary>
        /// Converts Flags to Attributes
        /// </summary>
        private DM2ContentIndexingMsg.AttributeFlag GetAttributeFlag(long flags)
        {
            // Each bit sets one field independently: 8 sets disabled, 2 sets system, 16 sets
            // hidden. For example, flags 26 (16+8+2) set all three, while flags 4 set none.
            DM2ContentIndexingMsg.AttributeFlag attribs = new DM2ContentIndexingMsg.AttributeFlag();
            Convert.ToInt32(flags);
            if ((flags & 8) == 8)
            {
                attribs.disabled = true;
            }
            if ((flags & 2) == 2)
            {
                attribs.system = true;
            }
            if ((flags & 16) == 16)
            {
                attribs.hidden = true;
            }
            return attribs;
        }
    }
}
