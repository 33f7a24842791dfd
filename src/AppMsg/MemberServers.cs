/*
 * Lists member servers as a list of MemberServer wrappers.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class MemberServers
    {
        public List<MemberServer> memberServers;
    }
}
