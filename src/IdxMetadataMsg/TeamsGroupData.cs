/*
 * Team SMTP address and visibility, each with an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class TeamsGroupData
    {
        public bool isteamSmtpSet, isteamVisibilitySet;
        public string teamSmtp, teamVisibility;
    }
}
