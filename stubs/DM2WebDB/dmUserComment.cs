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

        public bool Update(string commentId, string comment)
        {
            return WebDbStore.Update("comment", new object[] { Columns.CommentID.ToString(), commentId }, Columns.Comment.ToString(), comment, NewColumns.LastModifiedTime.ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds()) > 0;
        }

        /// <summary>The comments of the container, on the item of the request where it names one.</summary>
        public DataTable Select(DM2ContentIndexingDataContract.GetAnnotationReq req)
        {
            return Table(WebDbStore.Select("comment", Columns.ContainerID.ToString(), req.containerGuid)
                .Where(c => string.IsNullOrEmpty(req.resultSetID) || WebDbStore.Str(c, Columns.ResultSetID.ToString()) == req.resultSetID));
        }

        /// <summary>The comments of the container on the given items (matched by turbo GUID or path), with the item's path as documentId.</summary>
        public DataTable Select(string containerId, DataTable items)
        {
            Dictionary<string, string> documentIds = new Dictionary<string, string>();
            foreach (DataRow item in items.Rows)
            {
                string path = Convert.ToString(item[dmResultSet.Columns.Path.ToString()]);
                documentIds[Convert.ToString(item[dmResultSet.Columns.TurboGUID.ToString()])] = path;
                documentIds[path] = path;
            }
            string documentId;
            return Table(WebDbStore.Select("comment", Columns.ContainerID.ToString(), containerId)
                .Where(c => documentIds.TryGetValue(WebDbStore.Str(c, Columns.ResultSetID.ToString()) ?? string.Empty, out documentId))
                .Select(c => new Dictionary<string, string>(c) { ["documentId"] = documentIds[WebDbStore.Str(c, Columns.ResultSetID.ToString())] }));
        }

        private static DataTable Table(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.Typed("comment", Enum.GetNames(typeof(Columns)).Concat(new[] { NewColumns.LastModifiedTime.ToString(), "documentId" }), rows, false,
                Columns.CommentSaveTime, typeof(DateTime), NewColumns.LastModifiedTime, typeof(DateTime));
        }
    }
}
