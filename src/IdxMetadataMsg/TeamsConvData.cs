namespace IdxMetadataMsg
{
    public class TeamsConvData
    {
        public bool isconvItemTypeSet, isteamsConvAttachmentCountSet, isteamsConvAttachmentListSet, isteamsConvHasHostedContentsSet, isteamsConvHasRepliesSet, isteamsConvImportanceSet, isteamsConvMessageTypeSet, isteamsConvSenderIdSet, isteamsConvSenderNameSet, isteamsConvSenderTypeSet, isteamsConvSubjectSet;
        public string convItemType, teamsConvAttachmentCount, teamsConvAttachmentList, teamsConvHasHostedContents, teamsConvHasReplies, teamsConvImportance, teamsConvMessageType, teamsConvSenderId, teamsConvSenderName, teamsConvSenderType, teamsConvSubject;
    }
}
