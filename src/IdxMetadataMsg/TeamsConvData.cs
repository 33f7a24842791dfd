/*
 * Conversation item fields: three ints, two bool values and six strings, and each of these eleven
 * has an is...Set bool. teamsConvHasReplies and teamsConvHasHostedContents are values, not
 * presence flags.
 */
namespace IdxMetadataMsg
{
    public class TeamsConvData
    {
        public bool isconvItemTypeSet, isteamsConvAttachmentCountSet, isteamsConvAttachmentListSet, isteamsConvHasHostedContentsSet, isteamsConvHasRepliesSet, isteamsConvImportanceSet, isteamsConvMessageTypeSet, isteamsConvSenderIdSet, isteamsConvSenderNameSet, isteamsConvSenderTypeSet, isteamsConvSubjectSet;
        public int convItemType, teamsConvAttachmentCount, teamsConvSenderType;
        public bool teamsConvHasHostedContents, teamsConvHasReplies;
        public string teamsConvAttachmentList, teamsConvImportance, teamsConvMessageType, teamsConvSenderId, teamsConvSenderName, teamsConvSubject;
    }
}
