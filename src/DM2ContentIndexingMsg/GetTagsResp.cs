/*
 * Pairs a list of ContainerTags with a list of Error entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetTagsResp
    {
        public List<ContainerTags> containerTags;
        public List<Error> errList;
    }
}
