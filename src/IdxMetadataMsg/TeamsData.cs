/*
 * One item with an id, name, type, two times and six optional sub-blocks. Nine is...Set bools
 * cover the id, name, type and the six blocks, while the two times have no flag.
 */
namespace IdxMetadataMsg
{
    public class TeamsData
    {
        public string teamsItemId, teamsItemName;
        public TeamsItemType teamsItemType;
        public long createdTime, deletedTime;
        public bool isteamsItemIdSet, isteamsItemNameSet, isteamsItemTypeSet, issrcTeamInfoSet, isconvDataSet, isfileDataSet, istabDataSet, isgroupDataSet, ischannelDataSet;
        public TeamsSrcTeamInfo srcTeamInfo;
        public TeamsConvData convData;
        public TeamsFileData fileData;
        public TeamsTabData tabData;
        public TeamsGroupData groupData;
        public TeamsChannelData channelData;
    }
}
