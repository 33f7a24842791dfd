/*
 * Returns SharePoint member servers wrapped in one MemberServers object.
 */
namespace AppMsg
{
    public class GetSPMemberServersResponse
    {
        public MemberServers spMemberServers;
    }
}
