using com.pelvevel.biz.com.pelvevel.biz.export.format.edrm11;
using com.pelvevel.biz.helper.xml;
using com.pelvevel.biz.legacy;
using System;
using System.Linq;

namespace com.pelvevel.biz.export.format.edrm11
{
    /// <summary>
    /// Class Implements the EDRM XML Export
    /// </summary>
    public class EDRMLExport
    {
        /// <summary>
        /// the data that we will be using for the downloads
        /// </summary>
        private EDRMData data;

        /// <summary>
        /// the url prefix which needs to be set before the url to be downloaded
        /// </summary>
        string urlPrefix;

        /// <summary>
        /// Setter method for the url
        /// </summary>
        /// <param name="value"></param>
        public void setUrlPrefix(string value)
        {
            this.urlPrefix = value;
        }

        /// <summary>
        /// the constructor for the EDRMLExport
        /// </summary>
        /// <param name="itemsToExport">the edrm l data to be used for the export</param>
        public EDRMLExport(EDRMData itemsToExport)
        {
            // Fails fast on construction, because every populate method below dereferences the
            // data without its own null check.
            if (itemsToExport == null)
            {
                throw new ArgumentNullException(nameof(itemsToExport));
            }

            data = itemsToExport;
        }

        /// <summary>
        /// Serializes the export data to an XML Document, and returns it as a string.
        /// </summary>
        /// <returns>A string version of the serialized XML.</returns>
        public string exportToXML()
        {
            string METHODNAME = "EDRMLExport:exportToXML";
            string retValue = null;
            XMLSerializer serializerStrObj = null;
            try
            {
                if (serializerStrObj == null)
                {
                    serializerStrObj = new XMLSerializer();
                }

                // Passes the URL prefix through to the serializer; it stays null unless
                // setUrlPrefix was called first.
                retValue = serializerStrObj.SerializeObject(populateRoot(), typeof(Root), urlPrefix);
            }
            catch (Exception ex)
            {
                // Logs and swallows the failure, so the caller receives null instead of an
                // exception and must check for it.
                GlobalInitializer.getLogger().DebugLvl(METHODNAME, 1, "The XML returned : [{0}]", retValue);
                GlobalInitializer.getLogger().logException(METHODNAME, ex);
            }

            return retValue;
        }

        /// <summary>
        /// Builds the Root File out of the data that is present in the XML structure
        /// </summary>
        /// <returns>the Root node object</returns>
        public Root populateRoot()
        {
            Root root = new Root();
            root.Batch = this.populateBatchType();
            root.CaseId = data.ContainerName;
            // The interchange type is always Update, whatever the download contains.
            root.DataInterchangeType = Action.Update;
            // Empty descriptions become null so the serializer omits the attribute rather than
            // writing an empty one.
            if (String.IsNullOrEmpty(data.Description))
            {
                root.Description = null;
            }
            else
            {
                root.Description = data.Description;
            }

            root.MajorVersion = data.MajorVer;
            root.MinorVersion = data.MinorVer;
            root.RootFilePath = data.DownloadPath;

            root.PageInformation = populatePagingInfo();

            return root;
        }

        public PageInfo populatePagingInfo()
        {
            PageInfo pgInfo = new PageInfo();
            pgInfo.NextPageLink = ((data != null && data.PagingInfo != null) ? data.PagingInfo.NextPageLink : string.Empty);
            pgInfo.PreviousPageLink = ((data != null && data.PagingInfo != null) ? data.PagingInfo.PreviousPageLink : string.Empty);
            // When neither link is set, the whole PageInformation node is dropped instead of being
            // written with two empty links.
            if(String.IsNullOrEmpty(pgInfo.NextPageLink) && String.IsNullOrEmpty(pgInfo.PreviousPageLink)) {
                pgInfo = null;
            }
            return pgInfo;
        }

        /// <summary>
        /// Populate the EDRM Batch
        /// </summary>
        /// <returns>the batch item</returns>
        public BatchType[] populateBatchType()
        {
            // The export always holds exactly one batch, named after the container.
            BatchType[] batchArrayObj = new BatchType[1];
            BatchType batchObj = new BatchType();
            batchArrayObj[0] = batchObj;
            batchObj.name = data.ContainerName;
            batchObj.Documents = this.populateDocumentType();
            // Folders stay null because populateFoldersType always returns null.
            batchObj.Folders = this.populateFoldersType();
            batchObj.name = data.ContainerName;
            return batchArrayObj;
        }

        /// <summary>
        /// Build the file system Document Type
        /// </summary>
        /// <returns>file system Document Type</returns>
        public DocumentType[] populateDocumentType()
        {
            string METHODNAME = "EDRMLExport:populateDocumentType";
            DocumentType[] documentVar = null;
            try
            {
                // A null or empty item list leaves the array null, so the batch serializes with no
                // Documents node.
                if (data != null && data.ResultItemList != null && data.ResultItemList.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(METHODNAME, 5, "Total number of ResultItem: [{0}]", data.ResultItemList.Count);
                    documentVar = new DocumentType[data.ResultItemList.Count];
                    for (int i = 0; i < data.ResultItemList.Count; i++)
                    {

                        // Each list entry is an ItemData XML string, deserialized here; the same
                        // raw string is also kept as CustomDocumentInfo below.
                        ItemData eachItem = getObject(data.ResultItemList[i]);
                        // An entry that does not parse is left out: its slot stays null, which the
                        // Documents array does not write, and the other documents are kept.
                        if (eachItem == null)
                        {
                            continue;
                        }
                        documentVar[i] = new DocumentType();
                        documentVar[i].CustomDocumentInfo = data.ResultItemList[i];
                        documentVar[i].DocID = eachItem.documentIdField;

                        documentVar[i].DocType = eachItem.appTypeField != null ? eachItem.appTypeField.name : null;
                        documentVar[i].Files = this.populateDocumentFile(eachItem);
                        documentVar[i].MimeType = eachItem.MIMETypeField;
                        documentVar[i].Reviews = this.populateReviewType(eachItem);
                        documentVar[i].Tags = this.populateTagType(eachItem);
                        documentVar[i].Locations = this.populateLocationType(eachItem);

                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(METHODNAME, 2, "Total number of ResultItem is zero");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHODNAME, ex);
                documentVar = null;
            }

            return documentVar;
        }

        /// <summary>
        /// Returns null on a parse failure instead of throwing, after logging the exception.
        /// </summary>
        private ItemData getObject(string xmlString)
        {
            string METHODNAME = "EDRMLExport:getObject";
            ItemData docArray = null;
            try
            {
                XMLDeSerializer deserializer = new XMLDeSerializer();
                docArray = (ItemData)deserializer.DeserializeObject(xmlString, typeof(ItemData));
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHODNAME, ex);
            }

            return docArray;
        }

        /// <summary>
        /// populate the annotation list
        /// </summary>
        /// <param name="eachItem"></param>
        /// <returns></returns>
        public TagType[] populateTagType(ItemData eachItem) //This function adds all the tags to the relevant location
        {
            TagType[] tagTypeArray = null;
            // Items without tags still get one tag filled with "N\A" in every field, so each
            // document carries a Tags node.
            if (eachItem != null && eachItem.tagsField != null && eachItem.tagsField.Count > 0)
            {
                var tagLength = eachItem.tagsField.Count;
                tagTypeArray = new TagType[tagLength];
                for (int i = 0; i < tagLength; i++)
                {
                    tagTypeArray[i] = new TagType();
                    var tagItem = eachItem.tagsField[i];
                    // A tag with no user element is attributed to "N\A".
                    tagTypeArray[i].ModifiedBy = tagItem.user != null ? tagItem.user.userName : "N\\A";
                    tagTypeArray[i].TagName = tagItem.tagName;
                    tagTypeArray[i].TagDataType = DataType.Text;
                    // The annotation id is exported as the tag value and the annotation name as
                    // the tag name.
                    tagTypeArray[i].TagValue = tagItem.tagId;
                }
            }
            else
            {
                tagTypeArray = new TagType[1];
                tagTypeArray[0] = new TagType();
                tagTypeArray[0].ModifiedBy = "N\\A";
                tagTypeArray[0].TagName = "N\\A";
                tagTypeArray[0].TagDataType = DataType.Text;
                tagTypeArray[0].TagValue = "N\\A";
            }

            return tagTypeArray;
        }

        public RelationType populateRelationType()
        {
            return null;
        }

        public FoldersType populateFoldersType()
        {
            return null;
        }

        public FolderType populateFolderType()
        {
            return null;
        }

        public FolderDocumentType populaFolderDocumentType()
        {
            return null;
        }

        /// <summary>
        /// Build the locations object
        /// </summary>
        /// <returns>the locations object</returns>
        public LocationType[] populateLocationType(ItemData eachItem)
        {
            // Fills in the custodian on the item passed in, so this method changes eachItem as a
            // side effect.
            LocationType[] locationTypeArray = new LocationType[] { new LocationType() };
            if (String.IsNullOrEmpty(eachItem.OwnerField))
            {
                // A missing owner falls back to the logged-in user who runs the export.
                eachItem.OwnerField = data.Username;
            }
            // The "???" owner value is exported as an empty custodian; this runs after the
            // fallback, so an empty result can only come from this literal.
            if (eachItem.OwnerField == "???")
            {
                eachItem.OwnerField = String.Empty;
            }
            locationTypeArray[0].Custodian = eachItem.OwnerField;
            locationTypeArray[0].Description = null;
            locationTypeArray[0].LocationURI = eachItem.destinationPathField;
            return locationTypeArray;
        }

        /// <summary>
        /// populate comments of an element based on the comments that are present in the input element 
        /// </summary>
        /// <param name="eachItem">the result item</param>
        /// <returns>the array of comments for this result item</returns>
        public ReviewType[] populateReviewType(ItemData eachItem)
        {
            // Every document gets exactly one review holding all its comments as tags, or a single
            // "N\A" tag when there are none.
            ReviewType[] reviewArray = new ReviewType[1];
            ReviewType reviewObj = new ReviewType();
            TagType[] tagArray = null;
            if(eachItem.commentsField!= null && eachItem.commentsField.Count() > 0) {
                int tagLength = 0;
                tagLength = eachItem.commentsField.Count;
                tagArray = new TagType[tagLength];
                for(int i = 0; i < tagLength; i++) {
                    tagArray[i] = new TagType();
                    var tagItem = eachItem.commentsField[i];
                    tagArray[i].ModifiedBy = tagItem.lastModifiedUserName;
                    tagArray[i].TagName = tagItem.reviewSetName;
                    tagArray[i].TagDataType = DataType.Text;
                    tagArray[i].TagValue = tagItem.comment;
                    // The Unix epoch is treated as "no time recorded"; only other values set
                    // ModifiedOn and its Specified flag, so the attribute is otherwise omitted.
                    if(!new DateTime(1970,01,01,0,0,0,0).Equals(tagItem.lastModifiedTime)) {
                        tagArray[i].ModifiedOnSpecified = true;
                        tagArray[i].ModifiedOn = tagItem.lastModifiedTime;
                    }
                }
            }
            else
            {
                // This placeholder sets no TagDataType, unlike the populated case, so it keeps the
                // type's default.
                tagArray = new TagType[1];
                tagArray[0] = new TagType();
                tagArray[0].TagName = "N\\A";
                tagArray[0].ModifiedBy = "N\\A";
                tagArray[0].TagValue = "N\\A";
            }
            reviewObj.Tag = tagArray;
            reviewArray[0] = reviewObj;

            return reviewArray;
        }

        /// <summary>
        /// build the document file node
        /// </summary>
        /// <param name="eachItem">the element search result item</param>
        /// <returns>populate the document file</returns>
        public DocumentFile[] populateDocumentFile(ItemData eachItem)
        {
            DocumentFile[] documentFileArray = new DocumentFile[] { new DocumentFile() };
            // Each document exports a single native external file entry.
            documentFileArray[0].FileType = "Native"; //the file type should always be native in our case
            documentFileArray[0].Items = new object[] { this.populateDocumentFileExternalFile(eachItem) };
            return documentFileArray;
        }

        /// <summary>
        /// Build the DocumentFileExternalFile object( the node that will be sent )
        /// </summary>
        /// <param name="eachItem">the document result item Id</param>
        /// <returns>populate the external file</returns>
        public DocumentFileExternalFile populateDocumentFileExternalFile(ItemData eachItem)
        {
            DocumentFileExternalFile contents = new DocumentFileExternalFile();
            contents.FileName = eachItem.fileNameField;
            // Email items with no file path use the email links field instead; this throws if the
            // item has no EmailItem node.
            if(String.IsNullOrEmpty(eachItem.filePathField)) {
                contents.FilePath = eachItem.emailItemData.linksField;
            }
            else {
                contents.FilePath = eachItem.filePathField;
            }
            contents.FileSize = eachItem.sizeKBField;
            // The document id is written into the Hash field.
            contents.Hash = eachItem.documentIdField;
            return contents;
        }

        public RelatedDocumentsTypeRelationship populateDocumentsTypeRelationship()
        {
            return null;
        }
    }
}
