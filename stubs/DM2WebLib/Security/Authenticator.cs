// Stand-in for the Active Directory client (LDAP bind and user/group lookups): this system has no
// directory service, so every bind fails as it does where no directory server answers, and a
// lookup finds nothing.
using System;
using DM2WebLib.Utils;

namespace DM2WebLib.Security
{
    public class Authenticator : IDisposable
    {
        public string ADServerName { get; set; }
        public string SearchUserName { get; set; }

        public string FullyQualifiedSearchUserName
        {
            get { return SearchUserName ?? string.Empty; }
        }

        public string UserSID { get; private set; }
        public string ADUserGUID { get; private set; }
        public string ADUserAndGroupGUIDs { get; private set; }
        public string ADGroupMembersGUIDs { get; private set; }
        public string SMTPAddress { get; private set; }
        public string SMTPHistory { get; private set; }
        public string SIDsCommaDelimitedList { get; private set; }
        public string SIDsCommaDelimitedListExclWKSids { get; private set; }
        public string SidCommaDelimitedStringWithGrpMembers { get; private set; }
        public string SidCommaDelimitedStringWithGrpMembersExclWKSids { get; private set; }

        public Authenticator()
        {
            UserSID = ADUserGUID = ADUserAndGroupGUIDs = ADGroupMembersGUIDs = SMTPAddress = SMTPHistory = string.Empty;
            SIDsCommaDelimitedList = SIDsCommaDelimitedListExclWKSids = SidCommaDelimitedStringWithGrpMembers = SidCommaDelimitedStringWithGrpMembersExclWKSids = string.Empty;
        }

        /// <summary>Binds to the domain's directory with its service account (secureLDAP: a flag or its text): no directory answers here.</summary>
        public bool AuthenticateAgainstAD(string serviceUser, string servicePassword, string domainName, object secureLDAP, int port, string searchBase)
        {
            LogUtil.getLogger().DebugLvl("Authenticator:AuthenticateAgainstAD", 1, "No directory server [{0}] of domain [{1}] is reachable", ADServerName, domainName);
            return false;
        }

        /// <summary>The directory's display name of the user with the SID: none without a directory.</summary>
        public string GetResourceDomainUserDisplayName(string userSid)
        {
            return string.Empty;
        }

        /// <summary>The account name that has the SMTP address in the directory: none without a directory.</summary>
        public string DoesADContainSmtpAddress(string smtpAddress)
        {
            return string.Empty;
        }

        public void Dispose()
        {
        }
    }
}
