/*
 * Returns annotations as a list of user comment requests.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetAnnotationResp
    {
        public List<UserCommentReq> comments;
    }
}
