// Stand-in for the Domino (Lotus Notes) directory client: this system has no Domino directory, so
// no user is found in it and no names or groups come back.
namespace DM2WebLib.Security
{
    public class DominoDirAuthenticator
    {
        public DominoDirAuthenticator(string hostName, string serviceUser, string servicePassword, string port, bool secure)
        {
        }

        public string[] UserCanonicalNames { get; private set; } = new string[0];
        public string[] AllUserGroupsHNs { get; private set; } = new string[0];
        public string[] AllMemberGroupsOfGroupHNs { get; private set; } = new string[0];
        public string[] AllMemberUsersOfGroupHNs { get; private set; } = new string[0];
        public string AllMemberUsersOfGroupHNsExactPhraseDelimitedString { get; private set; } = string.Empty;
        public string AllMemberUsersOfGroupCNsExactPhraseDelimitedString { get; private set; } = string.Empty;

        public bool IsUserPresentInDirectory(string userSearchValue)
        {
            return false;
        }
    }
}
