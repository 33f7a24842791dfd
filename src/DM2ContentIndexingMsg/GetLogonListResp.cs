/*
 * Holds a public list of DomainInfo entries and nothing else.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetLogonListResp
    {
        public List<DomainInfo> domains;
    }
}
