// Stand-in for the management server's item comments table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmUserComment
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
    }
}
