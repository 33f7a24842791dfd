/*
 * Returns a comment id with any errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class UserCommentResp
    {
        public string commentId;
        public List<Error> errList;
    }
}
