/*
 * File creator and modifier details: two int types and five strings, each of the seven with an
 * is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class TeamsFileData
    {
        public bool isteamsFileCreatorIdSet, isteamsFileCreatorNameSet, isteamsFileCreatorTypeSet, isteamsFileMimeTypeSet, isteamsFileModifierIdSet, isteamsFileModifierNameSet, isteamsFileModifierTypeSet;
        public int teamsFileCreatorType, teamsFileModifierType;
        public string teamsFileCreatorId, teamsFileCreatorName, teamsFileMimeType, teamsFileModifierId, teamsFileModifierName;
    }
}
