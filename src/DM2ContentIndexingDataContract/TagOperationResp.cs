/*
 * Returns the affected tag and any errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class TagOperationResp
    {
        public List<Error> errList;
        public Tag tag;
    }
}
