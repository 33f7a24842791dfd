// Stand-in for the Domino (Lotus Notes) sign-in: this system has no Domino server, so every
// sign-in fails as it does where no Domino server answers.
namespace DM2WebLib.Security.domino
{
    public class DominoAuthenticator
    {
        public bool DominoLogin(string userName, string password, string hostName, string domainName, string port)
        {
            return false;
        }
    }
}
