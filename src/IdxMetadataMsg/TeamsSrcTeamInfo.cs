/*
 * Source team GUID, name and SMTP address, each with an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class TeamsSrcTeamInfo
    {
        public bool issrcTeamGUIDSet, issrcTeamNameSet, issrcTeamSmtpAddressSet;
        public string srcTeamGUID, srcTeamName, srcTeamSmtpAddress;
    }
}
