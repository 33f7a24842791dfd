namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The account a search engine is queried with.
    /// </summary>
    public class Credentials
    {
        public string user;
        public string password;
        public string domain;
    }
}
