namespace DM2WebLib
{
    /// <summary>Sign-in of a database.</summary>
    public class DBInfo
    {
        public string sUser;
        public string sCred;
    }
}
