using com.pelvevel.biz.com.pelvevel.biz.export.format.edrm11;
using com.pelvevel.biz.helper.xml;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.pelvevel.biz.export.format.edrm11
{
    /// <summary>
    /// EDRM node for user information : User Id and User Name
    /// </summary>
    public class UserInformation
    {
        /// <summary>
        /// User Id
        /// </summary>
        [XmlAttribute(AttributeName = "UserId")]
        public string userGuid { set; get; }
        /// <summary>
        /// User Name
        /// </summary>
        [XmlAttribute(AttributeName = "UserName")]
        public string userName { set; get; }
    }

    /// <summary>
    /// EDRM Node : Email information about each node
    /// </summary>
    public class EmailItemData
    {
        /// <summary>
        /// Subject of Email Item
        /// </summary>
        [XmlAttribute(AttributeName = "Subject")]
        public string subjectField { set; get; }

        /// <summary>
        /// From information
        /// </summary>
        [XmlAttribute(AttributeName = "From")]
        public string fromField { set; get; }
        /// <summary>
        /// From in smtp format
        /// </summary>
        [XmlAttribute(AttributeName = "From_smtp")]
        public string smtpFromField { set; get; }

        /// <summary>
        /// To Id list
        /// </summary>
        [XmlAttribute(AttributeName = "To")]
        public string toField { set; get; }
        /// <summary>
        /// To in smtp format
        /// </summary>
        [XmlAttribute(AttributeName = "To_smtp")]
        public string smtpToField { set; get; }

        /// <summary>
        /// CC Id List
        /// </summary>
        [XmlAttribute(AttributeName = "Cc")]
        public string ccField { set; get; }
        /// <summary>
        /// Cc in smtp format
        /// </summary>
        [XmlAttribute(AttributeName = "Cc_smtp")]
        public string smtpCCField { set; get; }

        /// <summary>
        /// BCC Id List
        /// </summary>
        [XmlAttribute(AttributeName = "Bcc")]
        public string bccField { set; get; }
        /// <summary>
        /// BCC in smtp format
        /// </summary>
        [XmlAttribute(AttributeName = "Bcc_smtp")]
        public string smtpBCCField { set; get; }

        /// <summary>
        /// OFS Links
        /// </summary>
        [XmlAttribute(AttributeName = "Lnks")]
        public string linksField { set; get; }

        /// <summary>
        /// Attached to item
        /// </summary>
        [XmlAttribute(AttributeName = "Attachment")]
        public string attachedToField { set; get; }

        /// <summary>
        /// Message Flags
        /// </summary>
        public Int32 messageFlagsField { set; get; }

        /// <summary>
        /// Email Mail Box
        /// </summary>
        [XmlAttribute(AttributeName = "Mailbox")]
        public string mailBoxField { set; get; }

        /// <summary>
        /// List of attachments
        /// </summary>
        [XmlAttribute(AttributeName = "Attachments")]
        public string attachmentsField { set; get; }

        /// <summary>
        /// Attachment name
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentName")]
        public string attachmentNameField { set; get; }

        /// <summary>
        /// Link Owners
        /// </summary>
        [XmlAttribute(AttributeName = "OwnerLink")]
        public string linkOwnersField { set; get; }

        /// <summary>
        /// Wrapper to convert DM objects to EDRM objects
        /// </summary>
        /// <param name="emailItem">DM Email object</param>
        /// <returns>EDRM Email object</returns>
        internal EmailItemData convertToObject(GEMailResult emailItem)
        {
            // Copies every field of the source email result onto this same instance and returns
            // it, so a call mutates the object it is made on rather than building a fresh one.
            this.attachedToField = emailItem.attachedTo;
            this.attachmentNameField = emailItem.attachmentName;
            this.attachmentsField = emailItem.attachments;
            this.bccField = emailItem.bcc;
            this.ccField = emailItem.cc;
            this.fromField = emailItem.from;
            this.linkOwnersField = emailItem.linkOwners;
            this.linksField = emailItem.links;
            this.mailBoxField = emailItem.mailBox;
            // messageFlagsField carries no XmlAttribute, so the serializer writes it as a child
            // element instead of an attribute like its neighbours.
            this.messageFlagsField = emailItem.messageFlags;
            this.smtpBCCField = emailItem.smtpBCC;
            this.smtpCCField = emailItem.smtpCC;
            this.smtpFromField = emailItem.smtpFrom;
            this.smtpToField = emailItem.smtpTo;
            this.subjectField = emailItem.subject;
            this.toField = emailItem.to;
            return this;
        }
    }

    /// <summary>
    /// Node for comments
    /// </summary>
    public class UserCommentData
    {
        /// <summary>
        /// the Review Set Name
        /// </summary>
        [XmlAttribute(AttributeName = "ReviewSetName")]
        public string reviewSetName { set; get; }
        /// <summary>
        /// The comment
        /// </summary>
        [XmlAttribute(AttributeName = "Comment")]
        public string comment { set; get; }
        /// <summary>
        /// Comment last modified time in date time format
        /// </summary>
        [XmlAttribute(AttributeName = "LastModifiedTime")]
        public DateTime lastModifiedTime { set; get; }
        /// <summary>
        /// Comment last modied user name
        /// </summary>
        [XmlAttribute(AttributeName = "LastModifiedUser")]
        public string lastModifiedUserName { set; get; }
        /// <summary>
        /// Comment associated document Id
        /// </summary>
        [XmlAttribute(AttributeName = "DocumentId")]
        public string documentId { set; get; }

        /// <summary>
        /// Comment last modified time in epoch time
        /// </summary>
        public int lastModifiedEpochTime { set;  get; }

    }

    /// <summary>
    ///  Tag for Eiscovery Export : Comments and AnnotationItem is combined to gether
    /// </summary>
    public class TagItemData
    {
        /// <summary>
        /// Review Set Id ( Annotation ID)
        /// </summary>
        [XmlAttribute(AttributeName = "AnnotationId")]
        public string tagId { set; get; }

        /// <summary>
        /// Review Set Name ( AnnotaitonName)
        /// </summary>
        [XmlAttribute(AttributeName = "AnnotationName")]
        public string tagName { set; get; }

        /// <summary>
        /// Serialized as a nested UserInfo element; a null user omits the element, which is why the
        /// export falls back to a placeholder author.
        /// </summary>
        [XmlElement(ElementName = "UserInfo")]
        public UserInformation user { get; set; }

        /// <summary>
        /// Wrapper to convert Data from DM to EDRM schema
        /// </summary>
        /// <returns>List of annotations for one element</returns>
        internal static List<TagItemData> convertToObject()
        {

            // Builds a single placeholder annotation for items that have no tags, so the exported
            // list is never empty.
            TagItemData tag = new TagItemData();
            // The id is left empty while the name and user read "None"; consumers that key on
            // tagId will see an empty value here.
            tag.tagId = "";
            tag.tagName = "None";
            tag.user = new UserInformation();
            tag.user.userGuid = "None";
            tag.user.userName = "None";
            // Always returns a one-element list; a caller never gets null or an empty list from
            // this method.
            return new List<TagItemData>()
            {
                tag
            };
        }
    }


    /// <summary>
    /// Wrapper holder for XML seriailization
    /// </summary>
    public class ItemData
    {
        /// <summary>
        /// Type of Application : Email, File System, SQL etc
        /// </summary>
        [XmlAttribute(AttributeName = "ApplicationId")]
        public int appIdField { set; get; }

        /// <summary>
        /// the job id when item is backed up
        /// </summary>
        [XmlAttribute(AttributeName = "BackupJobId")]
        public long jobIdField { set; get; }

        /// <summary>
        /// The mime file format
        /// </summary>
        [XmlAttribute(AttributeName = "ContentType")]
        public string MIMETypeField { set; get; }

        /// <summary>
        /// The owner information
        /// </summary>
        [XmlIgnore]
        [XmlAttribute(AttributeName = "Entity")]
        public string entityField { set; get; }

        /// <summary>
        /// The file size in string assigned by search to be displayed
        /// </summary>
        [XmlAttribute(AttributeName = "Size(KB)")]
        public string sizeKBField { set; get; }

        /// <summary>
        /// The folder path of the item
        /// </summary>
        [XmlAttribute(AttributeName = "SourceFolderPath")]
        public string folderPathField { set; get; }

        /// <summary>
        /// the html preview of the data
        /// </summary>
        public string htmlsourceField { set; get; }

        /// <summary>
        /// Document vector Information
        /// </summary>
        public string docVectorField { set; get; }

        /// <summary>
        /// The Error code of push indexing operation
        /// </summary>
        [XmlAttribute(AttributeName = "ContentIndexStatus")]
        public string pushErrorField { set; get; }

        /// <summary>
        /// the rank based on the search
        /// </summary>
        [XmlAttribute(AttributeName = "Rank")]
        public double rankField { set; get; }

        /// <summary>
        /// Application type Information to be sent to EDRM Node ApplicationType
        /// </summary>
        [XmlElement(ElementName = "ApplicationType")]
        public EdrmAppType appTypeField { set; get; }

        /// <summary>
        /// Unique id of the result item
        /// </summary>
        [XmlAttribute(AttributeName = "ItemIdentifier")]
        public string ResultItemIDField { set; get; }

        /// <summary>
        /// Email item of the email result item is not null
        /// </summary>
        [XmlElement(ElementName = "EmailItem")]
        public EmailItemData emailItemData { set; get; }

        /// <summary>
        /// The content indexing job id of the item
        /// </summary>
        [XmlAttribute(AttributeName = "ContentIndexJobId")]
        public long ciJobIdField { set; get; }

        /// <summary>
        /// The archive file ID
        /// </summary>
        [XmlAttribute(AttributeName = "ArchiveFileIdentifier")]
        public long aFileIdField { set; get; }

        /// <summary>
        /// The Annotation or the Tag
        /// </summary>
        [XmlElement(ElementName = "AnnotationItems")]
        public List<TagItemData> tagsField { set; get; }

        /// <summary>
        /// The file path
        /// </summary>
        [XmlAttribute(AttributeName = "SourceFilePath")]
        public string filePathField { set; get; }

        /// <summary>
        /// The length of the archive file
        /// </summary>
        [XmlAttribute(AttributeName = "ArchiveFileLength")]
        public long aFileLengthField { set; get; }

        /// <summary>
        /// The dynamic Teaser on the file
        /// </summary>
        [XmlAttribute(AttributeName = "Teaser")]
        public string dynTeaserField { set; get; }

        /// <summary>
        /// The last modified time in epoch representation
        /// </summary>
        [XmlAttribute(AttributeName = "ModifiedTime")]
        public string modifiedTimeField { set; get; }

        /// <summary>
        /// Client Information
        /// </summary>
        [XmlElement(ElementName = "ClientInfo")]
        public IdNameItemData clientIdField { set; get; }

        /// <summary>
        /// Backup time in epoch format
        /// </summary>
        [XmlAttribute(AttributeName = "BackupTime")]
        public string backupTimeField { set; get; }

        /// <summary>
        /// name of the file
        /// </summary>
        [XmlAttribute(AttributeName = "FileName")]
        public string fileNameField { set; get; }

        /// <summary>
        /// The virtual path of the item request by the user
        /// </summary>
        [XmlAttribute(AttributeName = "PreviewURL")]
        public string viewsourceurlField { set; get; }

        /// <summary>
        /// The restore status of the item
        /// </summary>
        [XmlElement(ElementName = "RestoreStatus")]
        public IdNameItemData restoreStatusField { set; get; }

        /// <summary>
        /// The archive file offset
        /// </summary>
        [XmlAttribute(AttributeName = "ArchiveFileOffset")]
        public long aFileOffsetField { set; get; }

        /// <summary>
        /// the commcell number for the item
        /// </summary>
        [XmlAttribute(AttributeName = "CommCellNumber")]
        public int commcellNoField { set; get; }

        /// <summary>
        /// the document id
        /// </summary>
        [XmlAttribute(AttributeName = "DocIdentifier")]
        public string documentIdField { set; get; }

        /// <summary>
        /// is the item is hold
        /// </summary>
        [XmlElement(ElementName = "HoldStatus")]
        public IdNameItemData legalHoldStatusField { set; get; }

        /// <summary>
        /// the destination final path
        /// </summary>
        [XmlAttribute(AttributeName = "CacheLocation")]
        public string destinationPathField { set; get; }

        /// <summary>
        /// ERM status of the item: retained or deleted
        /// </summary>
        [XmlElement(ElementName = "ERMStatus")]
        public IdNameItemData ermStatusField { set; get; }

        /// <summary>
        /// the comments on the item
        /// </summary>
        [XmlElement(ElementName = "UserComment")]
        public List<UserCommentData> commentsField { set; get; }

        /// <summary>
        /// Owner field : Contains the email Id of the file for File System
        /// </summary>
        [XmlElement(ElementName = "Owner")]
        public string OwnerField { set; get; }
    }
}
