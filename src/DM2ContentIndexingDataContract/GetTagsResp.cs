/*
 * Returns tags grouped per container, plus a list of errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetTagsResp
    {
        public List<ContainerTags> containerTags;
        public List<Error> errList;
    }
}
