/*
 * A path string plus the user account tied to it.
 */
namespace IdaMsg
{
    public class FilePath
    {
        public string path;
        public UserAccount userAccount;
    }
}
