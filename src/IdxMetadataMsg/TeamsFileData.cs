namespace IdxMetadataMsg
{
    public class TeamsFileData
    {
        public bool isteamsFileCreatorIdSet, isteamsFileCreatorNameSet, isteamsFileCreatorTypeSet, isteamsFileMimeTypeSet, isteamsFileModifierIdSet, isteamsFileModifierNameSet, isteamsFileModifierTypeSet;
        public string teamsFileCreatorId, teamsFileCreatorName, teamsFileCreatorType, teamsFileMimeType, teamsFileModifierId, teamsFileModifierName, teamsFileModifierType;
    }
}
