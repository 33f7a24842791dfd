/*
 * Bundles a Container list with an AttributeFlag, a table-output bool, and user and domain name
 * strings.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetTagsReq
    {
        public AttributeFlag attribute;
        public List<Container> containers;
        public string domainName;
        public bool isTableOutput;
        public string userGuid;
        public string userName;
    }
}
