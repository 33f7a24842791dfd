/*
 * Saves, updates and reads user comments through dmUserComment. saveUserComment chooses insert
 * when commentID is empty and update otherwise, then records an annotation audit. Failures are not
 * thrown from the save path but added to errList and returned in the response. errList is created
 * once per instance and never cleared, so a response carries every error that instance has
 * recorded so far. getUserComments turns selected rows into UserCommentReq objects with Unix
 * times. GetUserCommentsOfItems looks up comments for a set of search-result items.
 */
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.search;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using DM2ContentIndexingDataContract;
using DM2WebDB;

namespace com.pelvevel.biz.userComment
{
    using global::com.pelvevel.biz.export.format.edrm11;
    using System.Collections.Generic;
    public class UserComment
    {
        /// <summary>
        /// Set by saveUserComment before InsertUserComment or UpdateUserComment run; both read the
        /// request from this field, so they must only be called after it is assigned.
        /// </summary>
        private UserCommentReq userComment;
        private List<Error> errList;


        public UserComment()
        {
            errList = new List<Error>();
        }


        /// <summary>
        /// Returns the new or updated comment id, or an empty string on failure, with errList
        /// attached. Callers must check errList, because no failure is thrown.
        /// </summary>
        public UserCommentResp saveUserComment(UserCommentReq userCommentData)
        {
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::saveUserComment", 3, "Request received.. ");
            string strCommentId = string.Empty;
            Error error = null;
            UserCommentResp commentResp = null;
            try
            {
                commentResp = new UserCommentResp();
                if (userCommentData != null)
                {
                    this.userComment = userCommentData;
                    // An empty commentID means a new comment; any non-empty value is treated as an
                    // existing comment to update.
                    if (string.IsNullOrEmpty(userComment.commentID))
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::saveUserComment", 3, "Insert UserComment for the UserGuid :[{0}],Usercomment :[{1}]",userComment.userGUID,userComment.comment);
                        strCommentId = InsertUserComment();
                    }
                    else
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::saveUserComment", 3, "Update UserComment for CommentId :[{0}]", userComment.commentID);
                        strCommentId = UpdateUserComment();
                    }
                    // The audit runs even when the insert or update only recorded an error and
                    // returned an empty id; it is skipped only for a null request or an exception.
                    Audit audit = new Audit();
                    audit.annotationAudit(userCommentData.userGUID, userCommentData.resultSetID, userCommentData.containerID);
                }
                else
                {
                    error = new Error();
                    error.errorCode = 10;
                    error.errLogMessage = "UserCommonReq is null";
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::saveUserComment", 3, error.errLogMessage);
                    errList.Add(error);
                    strCommentId = string.Empty;
                }
            }
            catch (Exception e)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("UserComment::saveUserComment", e);
                error = new Error();
                error.errorCode = 10;
                error.errLogMessage = e.Message;
                errList.Add(error);
            }
            // After an exception strCommentId keeps what was assigned before it. For example, if
            // the audit throws after a successful insert, the new id is returned alongside the
            // error.
            commentResp.commentId = strCommentId;
            commentResp.errList = errList;
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::saveUserComment", 3, "Response Sent.. ");
            return commentResp;
        }



        /// <summary>
        /// Requires a non-empty comment and userGUID. On success it returns the generated
        /// CommentID; otherwise it returns an empty string and adds an error with code 10.
        /// </summary>
        private string InsertUserComment()
        {
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::InsertUserComment", 3, "Request received.. ");
            string strCommentId = string.Empty;

            Error error = null;
            try
            {
                if (string.IsNullOrEmpty(userComment.comment) || string.IsNullOrEmpty(userComment.userGUID))
                {
                    error = new Error();
                    error.errorCode = 10;
                    error.errLogMessage = "Invalid Inputs or Mandatory Field is null";
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::InsertUserComment", 3, "Invalid Inputs or Mandatory Field is null for the Params UserGUid: [{0}], Comments :[{1}]", userComment.userGUID, userComment.comment);
                    errList.Add(error);
                    strCommentId = string.Empty;
                }
                else
                {
                    // The request's session id is used when given; otherwise the current
                    // DM2Session.SessionID is stored.
                    dmUserComment obj = new dmUserComment(userComment.userGUID, string.IsNullOrEmpty(userComment.sessionID)?DM2Session.SessionID:userComment.sessionID);
                    obj[dmUserComment.Columns.ResultSetID.ToString()] = userComment.resultSetID;
                    obj[dmUserComment.Columns.ParentCommentID.ToString()] = userComment.parentCommentID;
                    obj[dmUserComment.Columns.Comment.ToString()] = userComment.comment;
                    obj[dmUserComment.Columns.ContainerID.ToString()] = userComment.containerID;

                    if (obj.Insert(null))
                    {
                        // The generated key is read back from the object after Insert. A
                        // successful insert with no key is still reported as a failure.
                        object commentid = obj.dmKeyValue(dmUserComment.Columns.CommentID.ToString());

                        if (commentid != null)
                        {
                            strCommentId = commentid.ToString();
                        }
                        else
                        {
                            error = new Error();
                            error.errorCode = 10;
                            error.errLogMessage = "Could not obtain CommentId for inserted record";
                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::InsertUserComment", 3, error.errLogMessage);
                            errList.Add(error);
                            strCommentId = string.Empty;
                        }
                    }
                    else
                    {
                        error = new Error();
                        error.errorCode = 10;
                        error.errLogMessage = "Could not Insert User Comments";
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::InsertUserComment", 3, error.errLogMessage);
                        errList.Add(error);
                        strCommentId = string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("UserComment::InsertUserComment", e);
                error = new Error();
                error.errorCode = 10;
                error.errLogMessage = e.Message;
                errList.Add(error);
            }
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::InsertUserComment", 3, "Response Sent.. ");
            return strCommentId;
        }


        /// <summary>
        /// Changes only the text of the comment identified by commentID. It returns that same id on
        /// success and an empty string on failure, adding an error with code 10.
        /// </summary>
        private string UpdateUserComment()
        {
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::UpdateUserComment", 3, "Request received.. ");
            string strCommentId = string.Empty;

            Error error = null;
            try
            {
                // comment can be nullified by calling updateUserComment service
                if (userComment.comment == null || string.IsNullOrEmpty(userComment.commentID))
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::UpdateUserComment", 3, "Invalid Inputs or Mandatory Field is null for the Params CommentId: [{0}], Comments :[{1}]", userComment.commentID, userComment.comment);
                    error = new Error();
                    error.errorCode = 10;
                    error.errLogMessage = "Invalid Inputs or Mandatory Field is null";
                    errList.Add(error);
                    strCommentId = string.Empty;
                }
                else
                {
                    // Empty user and session values are passed because Update receives the comment
                    // id and text directly.
                    dmUserComment obj = new dmUserComment("","");
                    if (obj.Update(userComment.commentID, userComment.comment))
                    {
                        strCommentId = userComment.commentID;
                    }
                    else
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::UpdateUserComment", 3, "Could not Update User Comments");
                        error = new Error();
                        error.errorCode = 10;
                        error.errLogMessage = "Could not Update User Comments";
                        errList.Add(error);
                        strCommentId = string.Empty;
                    }
                }
               
            }
            catch (Exception e)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("UserComment::UpdateUserComment", e);
                error = new Error();
                error.errorCode = 10;
                error.errLogMessage = e.Message;
                errList.Add(error);
            }
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("UserComment::UpdateUserComment", 3, "Response Sent.. ");
            return strCommentId;
        }



        /// <summary>
        /// Unlike the save path, nothing here is caught, so an exception from Select or a row
        /// conversion reaches the caller.
        /// </summary>
        public GetAnnotationResp getUserComments(GetAnnotationReq oGetAnnotationReq)
        {
            DataTable dt = new dmUserComment().Select(oGetAnnotationReq);
            GetAnnotationResp resp = new GetAnnotationResp();
            resp.comments = new List<UserCommentReq>();

            //overriding the User Annotation request object values as per requirement
            UserCommentReq comment = null;
            foreach (DataRow dr in dt.Rows)
            {
                comment = new UserCommentReq();
                // containerID and commentID are converted without a DBNull check; a null column
                // becomes an empty string through DBNull's ToString.
                comment.containerID = dr[dmUserComment.Columns.ContainerID.ToString()].ToString();
                comment.commentID = dr[dmUserComment.Columns.CommentID.ToString()].ToString();
                comment.userGUID = dr[dmUserComment.Columns.UserGUID.ToString()] != DBNull.Value ? Convert.ToString(dr[dmUserComment.Columns.UserGUID.ToString()]) : String.Empty;
                comment.sessionID = dr[dmUserComment.Columns.SessionID.ToString()] != DBNull.Value ? Convert.ToString(dr[dmUserComment.Columns.SessionID.ToString()]) : String.Empty;
                comment.comment = dr[dmUserComment.Columns.Comment.ToString()] != DBNull.Value ? Convert.ToString(dr[dmUserComment.Columns.Comment.ToString()]) : String.Empty;
                // The user name is looked up separately for each row.
                comment.userName = dmSecurity.getUserName(comment.userGUID);
                // The epoch stands in for a missing time and is then reported as 0. For example, a
                // null CommentSaveTime gives createTime 0, and a stored time exactly at the epoch
                // also gives 0.
                DateTime epochDt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                DateTime createTime = dr[dmUserComment.Columns.CommentSaveTime.ToString()] != DBNull.Value ? Convert.ToDateTime(dr[dmUserComment.Columns.CommentSaveTime.ToString()]) : epochDt;
                comment.createTime = epochDt == createTime ? 0 : (long)WebUtilities.getUnixTimeFromDateTime(createTime);
                DateTime modifiedTime = dr[dmUserComment.NewColumns.LastModifiedTime.ToString()] != DBNull.Value ? Convert.ToDateTime(dr[dmUserComment.NewColumns.LastModifiedTime.ToString()]) : epochDt;
                comment.modifiedTime = epochDt == modifiedTime ? 0 : (long)WebUtilities.getUnixTimeFromDateTime(modifiedTime);
                resp.comments.Add(comment);
            }
            return resp;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so the list returned may be empty or partial. If a
        /// row fails partway, the rows added before it are still returned.
        /// </summary>
        public List<UserCommentData> GetUserCommentsOfItems(string containerId, DM2ContentIndexingMsg.GResultItems gResultItems)
        {
            string _function = "UserComment:GetUserCommentsFromTurboguid";
            List<UserCommentData> lstUserCommentData = new List<UserCommentData>();
            try
            {
                DataTable dt = IndexUtil.ConvertItemsToDataTable(gResultItems);
                dt = new dmUserComment().Select(containerId,dt);
                UserCommentData userCommentData = null;
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        userCommentData = new UserCommentData();
                        // Field<string> yields null for a null column, but Field<DateTime> throws
                        // on a null CommentSaveTime, which ends the loop through the catch.
                        userCommentData.comment = dr.Field<string>("Comment");
                        var username = dr.Field<string>("UserGUID");
                        // The UserGUID column value is resolved to a display name for
                        // lastModifiedUserName.
                        userCommentData.lastModifiedUserName = dmSecurity.getUserName(username);

                        userCommentData.lastModifiedTime = dr.Field<DateTime>("CommentSaveTime");
                        userCommentData.documentId = dr.Field<string>("documentId");
                        lstUserCommentData.Add(userCommentData);
                    }
                }
            }
            catch (Exception ex)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(_function, ex);
            }
            return lstUserCommentData;
        }

    }
}
