/*
 * Holds restore constants: a container details struct, a culture name, column enums for container
 * and result-set tables, and recall response types.
 */
using System;
namespace com.pelvevel.biz.restore
{

    public struct ContainerDetails
    {
        public DM2ContentIndexingDataContract.Container resultSetContainer;
        public DM2ContentIndexingDataContract.Container downloadContainer;
        public String downloadDesc;
        public DM2ContentIndexingDataContract.eGroupingField groupingField;
    }
    public struct CultureConstants
    {
        public const string US_CULTURE = "en-US";
    }

    /// <summary>
    /// Ordinals follow declaration order, from ContainerID 0 to cloudId 9.
    /// </summary>
    public enum DMContainerColumns
    {
        ContainerID, ContainerName, UserGUID, CreateTime, Attribute, Comment, OrigContainerID, containerGuid, containerType, cloudId
    }

    /// <summary>
    /// There are 38 members, so ResultSetID is 0 and EmailBcc is 37. Inserting a member shifts
    /// every later value.
    /// </summary>
    public enum DMResultSetColumns
    {
        ResultSetID, CommCellNumber, aFileID, aFileOffset, aFileLength, AppType, FileSizeKB, ModifiedTime, JobId, ResultSet, OriginalFullPath, DestinationPath, CreateTime,
        RestoreUserGUID, RestoreJobID, RestoreStatus, RestoreTime, Attribute, UserComments, ItemAttribute, TagGUIDList, FileName, documentID, ClientID,OwnerField, FromField, FolderPath, ItemAdded,
        IndexGUID, ID, ContainerItemID, Title, IsStub, AppId, EmailFrom, EmailTo, EmailCc, EmailBcc
    }

    /// <summary>
    /// Default is 0, so an unset field of this type reads as Default, not None.
    /// </summary>
    public enum RecallResponseType
    {
        Default,
        None,
        ByteData,
    }
}
