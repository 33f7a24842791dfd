/*
 * A tag operation type with the list of tags it applies to.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class TagModifyRequest
    {
        public CommonDataContract.OperationType operationType;
        public List<Tag> tags;
    }
}
