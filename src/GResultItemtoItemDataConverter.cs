/*
 * Turns a search result item (GResultItem) into an export record (ItemData). convert looks at
 * which argument is null and calls the matching direction through the Conversion delegate. The
 * GResultItem-to-ItemData path does several things: it copies the plain fields, classifies the
 * item as Message or File by application and data type to fill the owner, and converts Unix times
 * to text. It also resolves numeric ids into id/name pairs through the status enums and a client
 * lookup scoped to the request's user. Tags come from the map given to the constructor, and user
 * comments come from a per-item request scoped to ReviewSetGuid, so ReviewSetGuid and
 * ReviewSetName must be set before converting if comments are wanted. Empty tag and comment lists
 * are padded with one N/A entry.
 */
using DM2ContentIndexingDataContract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz
{
    namespace com.pelvevel.biz.export
    {
        using global::com.pelvevel.biz.container;
        using global::com.pelvevel.biz.export.format.edrm11;
        using global::com.pelvevel.biz.com.pelvevel.biz.export.format.edrm11;
        using global::com.pelvevel.biz.legacy;
        using global::com.pelvevel.biz.userComment;

        using DM2ContentIndexingMsg;
        using DM2WebLib;
        using System.Linq;
        using static DM2WebDB.dmResultSet;
        using static DM2WebDB.dmLegalHoldItemsToBackup;
        using UserInformation = global::com.pelvevel.biz.export.format.edrm11.UserInformation;
        /// <summary>
        /// One instance can convert many items; edrmReq, the tag map and the review set properties
        /// are read on every conversion and are not changed by it.
        /// </summary>
        public class GResultItemtoItemDataConverter
        {
            /// <summary>
            /// Signature shared by both directions, so convert can pick either private method and
            /// invoke it the same way; the GResultItem is the first argument and the ItemData the
            /// second.
            /// </summary>
            public delegate void Conversion(GResultItem input, ItemData output);
            /// <summary>
            /// Review set guid used for comment lookups; while it is empty (the default),
            /// convertGResultItemToItemData skips the comment request entirely.
            /// </summary>
            public string ReviewSetGuid
            {
                get { return reviewSetGuid; }
                set { reviewSetGuid = value; }
            }
            /// <summary>
            /// Copied into every UserCommentData built for the export, including the N/A padding
            /// entry.
            /// </summary>
            public string ReviewSetName
            {
                get { return reviewSetName; }
                set { reviewSetName = value; }
            }
            /// <summary>
            /// Request whose userInfo.userGuid scopes the client-name lookup in getClientItem, so
            /// it must carry user info before any conversion.
            /// </summary>
            protected EDRMReq edrmReq;
            private string reviewSetGuid = string.Empty;
            private string reviewSetName = string.Empty;
            /// <summary>
            /// Tag id to tag data; it stays null with the single-argument constructor, and then
            /// every item that has metadata gets only the N/A tag entry.
            /// </summary>
            protected Dictionary<string, TagItemData> tagItemDataMap;
            public GResultItemtoItemDataConverter(EDRMReq req)
            {
                edrmReq = req;
            }
            public GResultItemtoItemDataConverter(EDRMReq req,Dictionary<string, TagItemData> tagItemDataMap)
            {
                edrmReq = req;
                this.tagItemDataMap = tagItemDataMap;
            }
            /// <summary>
            /// Typed overload: the item is first passed to GenericConverter with the GResultItem
            /// type, and the result then goes through the object overload, whose null checks decide
            /// the direction.
            /// </summary>
            public object convert(DM2ContentIndexingDataContract.GResultItem input, object output) => convert(global::com.pelvevel.biz.common.utils.GenericConverter(input, typeof(GResultItem)), output);
            /// <summary>
            /// The direction follows which argument is null: a null input builds a new GResultItem
            /// from output, and a null output builds a new ItemData from input. When both are null
            /// an error is logged and null is returned; when neither is null nothing is converted
            /// and input comes back unchanged.
            /// </summary>
            public object convert(object input, object output)
            {
                string functionName = "GResultItemtoItemDataConverter:convert";
                if (input == null && output == null)
                {
                    GlobalInitializer.getLogger().Error(functionName, "The conversion cannot be done as both the input structures are null");
                }
                else if (input == null)
                {
                    GResultItem gres = new GResultItem();
                    ItemData itemdata = (ItemData)output;
                    Conversion con = new Conversion(this.convertItemDataToGResultItem);
                    con(gres, itemdata);
                    return gres;
                }
                else if(output == null)
                {
                    ItemData itemdata = new ItemData();
                    // The cast throws InvalidCastException if input is not a GResultItem, and
                    // nothing in this method catches it.
                    GResultItem gres = (GResultItem)input;
                    Conversion con = new Conversion(this.convertGResultItemToItemData);
                    con(gres, itemdata);
                    // Returned even if the conversion failed part-way, because
                    // convertGResultItemToItemData only logs its exceptions; the caller can
                    // receive a partly filled ItemData.
                    return itemdata;
                }
                return input;
            }
            /// <summary>
            /// Copies fields in a fixed order inside one try block. An exception, for example from
            /// the client or comment lookup, leaves every later field at its default and is only
            /// logged.
            /// </summary>
            private void convertGResultItemToItemData(GResultItem resultItem,ItemData itemData)
            {
                string functionName = "convertGResultItemToItemData";
                try
                {
                    String itemLog = String.Format(" aFileId:[{0}],aFileOffset:[{1}],commcellNo:[{2}]",
                        resultItem.aFileId,resultItem.aFileOffset,resultItem.commcellNo);
                    GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Conversion for the item : [{0}]", itemLog);
                    itemData.aFileIdField = resultItem.aFileId;
                    itemData.aFileLengthField = resultItem.aFileLength;
                    itemData.aFileOffsetField = resultItem.aFileOffset;
                    itemData.appIdField = resultItem.appId;
                    // appType.id carries the raw application type; name stays unset for items that
                    // match neither branch below.
                    EdrmAppType appType = new EdrmAppType();
                    appType.id = resultItem.appType;
                    //by looking at the dataType and the appId we are classifying out the type of data
                    if (Utilities.isEmailTypeIDA(resultItem.appType,resultItem.dataType) ||
                        Utilities.isOnlineExchangeTypeIDA(appType.id) ||
                        Utilities.isLotusNotesTypeIDA(appType.id))
                    {
                        // Messages always end up with an owner: a blank owner from ContainerUtils
                        // is replaced by the ??? placeholder.
                        appType.name = "Message";
                        itemData.OwnerField = ContainerUtils.getOwnerField(resultItem);
                        if(string.IsNullOrWhiteSpace(itemData.OwnerField))
                        {
                            itemData.OwnerField = "???";
                        }
                    }
                    else if (Utilities.isFileSystemTypeIDA(appType.id) ||
                        Utilities.isOnlineFileSystemTypeIDA(appType.id) ||
                        Utilities.isSharePointTypeIDA(appType.id))
                    {
                        // Files keep whatever owner ContainerUtils returns, even a blank one; only
                        // the appType 0 check below can still replace it.
                        appType.name = "File";
                        itemData.OwnerField = ContainerUtils.getOwnerField(resultItem);
                    }
                    // Covers items of application type 0 that got no owner from either branch; for
                    // example, appType 0 with a blank owner ends up as ???.
                    if (string.IsNullOrWhiteSpace(itemData.OwnerField) && appType.id == 0)
                    {
                        itemData.OwnerField = "???";
                    }
                    
                    itemData.appTypeField = appType;
                    // backupTime is a Unix timestamp cast to ulong before conversion and stored as
                    // DateTime.ToString text, so its format follows the current culture.
                    itemData.backupTimeField = Utilities.UnixTimeToDateTime((ulong)resultItem.backupTime).ToString();
                    itemData.ciJobIdField = resultItem.ciJobId;
                    itemData.clientIdField = getClientItem(resultItem.clientId);
                    itemData.commcellNoField = resultItem.commcellNo;
                    // When an item hash is present it replaces documentId as the exported document
                    // id; documentId is used only when itemHash is null or empty.
                    itemData.documentIdField = String.IsNullOrEmpty(resultItem.itemHash)?resultItem.documentId : resultItem.itemHash;
                    itemData.docVectorField = resultItem.docVector;
                    itemData.entityField = resultItem.entity;
                    itemData.fileNameField = resultItem.fileName;
                    itemData.filePathField = resultItem.filePath;
                    itemData.folderPathField = resultItem.folderPath;
                    itemData.jobIdField = resultItem.jobId;
                    itemData.MIMETypeField = resultItem.MIMEType;
                    itemData.modifiedTimeField = Utilities.UnixTimeToDateTime((ulong)resultItem.modifiedTime).ToString();
                    itemData.rankField = resultItem.rank;
                    // The restore status number becomes an id/name pair through ERestoreStatus.
                    itemData.restoreStatusField = getRestoreStatusItem(resultItem.restoreStatus);
                    itemData.ResultItemIDField = resultItem.ResultItemID;
                    // Comments cost one annotation request per item and are fetched only when both
                    // the item id and the review set guid are non-empty; otherwise commentsField
                    // is left unset rather than padded.
                    if(!String.IsNullOrEmpty(resultItem.ResultItemID) && !String.IsNullOrEmpty(ReviewSetGuid))
                    {
                        itemData.commentsField = getUserCommentList(resultItem.ResultItemID);
                    }
                    // sizeKB is stored as text through Convert.ToString.
                    itemData.sizeKBField = Convert.ToString(resultItem.sizeKB);
                    itemData.viewsourceurlField = resultItem.viewsourceurl;
                    // MetaData related Info
                    if(resultItem.metaData != null)
                    {
                        itemData.destinationPathField = resultItem.metaData.destinationPath;
                        itemData.ermStatusField = getERMStatusItem(resultItem.metaData.ermStatus);
                        itemData.legalHoldStatusField = getLegalHoldStatusItem(resultItem.metaData.legalHoldStatus);
                        // Tags are resolved only inside this branch, so an item without metadata
                        // gets no tag list at all, not even the N/A padding.
                        itemData.tagsField = getTagItemDataList(resultItem.metaData.tagIdList);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(functionName, 5, "MetaData info is null(destinationPath,ermStatus,legalHoldStatus will not be populated)..");
                    }
                    if(resultItem.appSpecific!=null)
                    {
                        // Only the eMail part of appSpecific is used;
                        // EmailItemData.convertToObject builds the email details from it.
                        itemData.emailItemData = new EmailItemData().convertToObject(resultItem.appSpecific.eMail);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(functionName, 5, "appSpecific info is null(itemData.emailItemData will not be populated)..");
                    }
                }
                catch(Exception ex)
                {
                    GlobalInitializer.getLogger().logException(functionName,ex);
                }
            }
            /// <summary>
            /// Enum.GetName returns null for a number with no named member, so an undefined status
            /// keeps its number in Id and gets the Name None.
            /// </summary>
            private IdNameItemData getRestoreStatusItem(int statusId)
            {
                IdNameItemData  data = new IdNameItemData();
                data.Id = statusId;
                String statusName = Enum.GetName(typeof(ERestoreStatus), statusId);
                data.Name = String.IsNullOrEmpty(statusName)?"None":statusName;
                return data;
            }
            /// <summary>
            /// Same mapping as the restore status, using LegalHoldItems_BackupStatus as the name
            /// source.
            /// </summary>
            private IdNameItemData getLegalHoldStatusItem(int statusId)
            {
                IdNameItemData data = new IdNameItemData();
                data.Id = statusId;
                String statusName = Enum.GetName(typeof(LegalHoldItems_BackupStatus), statusId);
                data.Name = String.IsNullOrEmpty(statusName) ? "None" : statusName;
                return data;
            }
            /// <summary>
            /// Same mapping as the restore status, using ERMStatus as the name source.
            /// </summary>
            private IdNameItemData getERMStatusItem(int statusId)
            {
                IdNameItemData data = new IdNameItemData();
                data.Id = statusId;
                String statusName = Enum.GetName(typeof(ERMStatus), statusId);
                data.Name = String.IsNullOrEmpty(statusName) ? "None" : statusName;
                return data;
            }
            /// <summary>
            /// Uses IdNameItemData.convertToObject to look the client up by id for the request's
            /// user. The returned object replaces the one built here, so Name is null when the
            /// client list cannot be loaded or the id is not in it.
            /// </summary>
            private IdNameItemData getClientItem(int clientId)
            {
                IdNameItemData data = new IdNameItemData();
                data.Id = clientId;
                data = data.convertToObject(data.Id,edrmReq.userInfo.userGuid, typeof(ClientItem));
                return data;
            }
            private void convertItemDataToGResultItem(GResultItem resultItem, ItemData itemData)
            {

            }
            /// <summary>
            /// Turns a comma-separated tag id string into the matching entries of tagItemDataMap,
            /// in the order the ids appear. Ids are matched exactly as split, without trimming, and
            /// unknown or empty ids are dropped; a repeated id adds the same entry again. Example:
            /// "3,,9" with only 9 in the map gives one entry, for 9.
            /// </summary>
            private List<TagItemData> getTagItemDataList(String tagIdList)
            {
                List<TagItemData> dataList = new List<TagItemData>();
                if (tagItemDataMap != null && tagItemDataMap.Count > 0 && !string.IsNullOrEmpty(tagIdList) )
                {
                    String[] tagIds = tagIdList.Split(',');
                    foreach(var tagId in tagIds)
                    {
                        if(!string.IsNullOrEmpty(tagId) && tagItemDataMap.ContainsKey(tagId))
                        {
                            dataList.Add(tagItemDataMap[tagId]);
                        }
                    }
                }
                //padding if no tag found
                if(dataList.Count == 0)
                {
                    // Whenever nothing matched (null or empty map, empty string, or no known ids),
                    // one tag with id, name and user all set to N/A is returned, so the export
                    // never gets an empty tag list from here.
                    TagItemData tagItemData = new TagItemData();
                    tagItemData.tagId = "N/A";
                    tagItemData.tagName = "N/A";
                    tagItemData.user = new UserInformation();
                    tagItemData.user.userGuid = "N/A";
                    tagItemData.user.userName = "N/A";
                    dataList.Add(tagItemData);
                }
                return dataList;
            }
            /// <summary>
            /// Fetches the item's comments for ReviewSetGuid through UserComment.getUserComments
            /// and maps each one to a UserCommentData tagged with ReviewSetName. An exception is
            /// logged and the list built so far is returned; that list can be empty, because the
            /// padding step is skipped on that path.
            /// </summary>
            private List<UserCommentData> getUserCommentList(String resultSetId)
            {
                String functionName = "GResultItemtoItemDataConverter:getUserCommentList";
                List<UserCommentData> dataList = new List<UserCommentData>();
                try
                {
                    GetAnnotationReq req = new GetAnnotationReq();
                    GetAnnotationResp resp = new GetAnnotationResp();
                    req.containerGuid = ReviewSetGuid;
                    req.resultSetID = resultSetId;
                    global::com.pelvevel.biz.userComment.UserComment commentHelper = new global::com.pelvevel.biz.userComment.UserComment();
                    resp = commentHelper.getUserComments(req);
                    UserCommentData data = null;
                    if(resp != null  && resp.comments!=null && resp.comments.Count() > 0)
                    {
                        foreach(var comment in resp.comments)
                        {
                            data = new UserCommentData();
                            data.reviewSetName = ReviewSetName;
                            data.comment = comment.comment;
                            data.lastModifiedUserName = comment.userName;
                            // The modified time is used when it is positive; a comment never
                            // edited (modifiedTime 0) falls back to its create time.
                            var lastModifiedTime = (ulong)(comment.modifiedTime > 0 ? comment.modifiedTime : comment.createTime);
                            data.lastModifiedTime = Utilities.UnixTimeToDateTime(lastModifiedTime);
                            dataList.Add(data);
                        }
                    }
                    //if in any case the dataList is still found empty then padding it with (N/A)
                    if(dataList.Count()<1)
                    {
                        // The padding entry uses the literal text N\A, with a backslash, for
                        // comment and user, and Unix time 0 as its time.
                        data = new UserCommentData();
                        data.reviewSetName = ReviewSetName;
                        data.comment = @"N\A";
                        data.lastModifiedUserName = @"N\A";
                        data.lastModifiedTime = Utilities.UnixTimeToDateTime(0);
                        dataList.Add(data);
                    }
                }
                catch(Exception e)
                {
                    GlobalInitializer.getLogger().logException(functionName, e);
                }
                return dataList;
            }
        }
    }

    
}
