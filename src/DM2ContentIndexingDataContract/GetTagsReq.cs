/*
 * Asks for the tags of listed containers for a user, with attribute flags, an integer disabled
 * value and a table output flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetTagsReq
    {
        public AttributeFlag attribute;
        public List<Container> containers;
        public int disabled;
        public bool isTableOutput;
        public string userGuid;
    }
}
