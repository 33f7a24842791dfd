// Stand-in for the management server's item comments table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmUserComment : dbBase
    {
        public enum Columns
        {
            ResultSetID,
            ParentCommentID,
            Comment,
            ContainerID,
            CommentID,
            UserGUID,
            SessionID,
            CommentSaveTime
        }

        public enum NewColumns
        {
            LastModifiedTime
        }

        // Comments are comment rows with the columns of Columns; CommentID is handed out by Insert.
        private readonly string userGuid;
        private readonly string sessionId;

        public dmUserComment()
        {
        }

        public dmUserComment(string userGuid, string sessionId)
        {
            this.userGuid = userGuid;
            this.sessionId = sessionId;
        }

        public bool Insert(object options)
        {
            int id = WebDbStore.NewId("comment", Columns.CommentID.ToString());
            this[Columns.CommentID.ToString()] = id;
            this[Columns.UserGUID.ToString()] = userGuid;
            this[Columns.SessionID.ToString()] = sessionId;
            this[Columns.CommentSaveTime.ToString()] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            WebDbStore.Insert("comment", values.SelectMany(v => new[] { v.Key, v.Value }).ToArray());
            return true;
        }

        public object dmKeyValue(string column)
        {
            object value = this[column];
            return value == DBNull.Value ? null : value;
        }

        public bool Update(int commentId, string comment)
        {
            return WebDbStore.Update("comment", new object[] { Columns.CommentID.ToString(), commentId }, Columns.Comment.ToString(), comment, NewColumns.LastModifiedTime.ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds()) > 0;
        }
    }
}
