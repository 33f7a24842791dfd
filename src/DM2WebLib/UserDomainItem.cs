namespace DM2WebLib
{
    /// <summary>A user of a directory domain with what it takes to look the user up there.</summary>
    public class UserDomainItem
    {
        public UserDomainItem(string user, string domain)
        {
            User = user;
            Domain = domain;
        }

        public string User { get; set; }
        public string Domain { get; set; }
        public int ServiceType { get; set; }
        public string ADServer { get; set; }
        public string ServiceUser { get; set; }
        public string ServicePass { get; set; }
        public bool UseSecureLDAP { get; set; }
    }
}
