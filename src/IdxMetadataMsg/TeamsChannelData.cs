/*
 * Channel type string beside its is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class TeamsChannelData
    {
        public bool ischannelTypeSet;
        public string channelType;
    }
}
