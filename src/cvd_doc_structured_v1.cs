[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class DocumentType {
    
    private TagType[] tagsField;
    
    private DocumentFile[] filesField;
    
    private ReviewType[] reviewsField;
    
    private LocationType[] locationsField;
    
    private object customDocumentInfoField;
    
    private string docIDField;
    
    private string docTypeField;
    
    private string mimeTypeField;

    [System.Xml.Serialization.XmlArrayItemAttribute("Tag", IsNullable=false)]
    public TagType[] Tags {
        get {
            return this.tagsField;
        }
        set {
            this.tagsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("File", IsNullable=false)]
    public DocumentFile[] Files {
        get {
            return this.filesField;
        }
        set {
            this.filesField = value;
        }
    }

    [System.Xml.Serialization.XmlArrayItemAttribute("Review", IsNullable=false)]
    public ReviewType[] Reviews {
        get {
            return this.reviewsField;
        }
        set {
            this.reviewsField = value;
        }
    }

    [System.Xml.Serialization.XmlArrayItemAttribute("Location", IsNullable=false)]
    public LocationType[] Locations {
        get {
            return this.locationsField;
        }
        set {
            this.locationsField = value;
        }
    }

    public object CustomDocumentInfo {
        get {
            return this.customDocumentInfoField;
        }
        set {
            this.customDocumentInfoField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DocID {
        get {
            return this.docIDField;
        }
        set {
            this.docIDField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DocType {
        get {
            return this.docTypeField;
        }
        set {
            this.docTypeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string MimeType {
        get {
            return this.mimeTypeField;
        }
        set {
            this.mimeTypeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class TagType {
    
    private string tagNameField;
    
    private DataType tagDataTypeField;
    
    private string tagValueField;
    
    private System.DateTime modifiedOnField;
    
    private bool modifiedOnFieldSpecified;
    
    private string modifiedByField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TagName {
        get {
            return this.tagNameField;
        }
        set {
            this.tagNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public DataType TagDataType {
        get {
            return this.tagDataTypeField;
        }
        set {
            this.tagDataTypeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TagValue {
        get {
            return this.tagValueField;
        }
        set {
            this.tagValueField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public System.DateTime ModifiedOn {
        get {
            return this.modifiedOnField;
        }
        set {
            this.modifiedOnField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ModifiedOnSpecified {
        get {
            return this.modifiedOnFieldSpecified;
        }
        set {
            this.modifiedOnFieldSpecified = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ModifiedBy {
        get {
            return this.modifiedByField;
        }
        set {
            this.modifiedByField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class RelationType {
    
    private RelationshipType typeField;
    
    private string parentDocIdField;
    
    private string childDocIdField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public RelationshipType Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ParentDocId {
        get {
            return this.parentDocIdField;
        }
        set {
            this.parentDocIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ChildDocId {
        get {
            return this.childDocIdField;
        }
        set {
            this.childDocIdField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class PageInfo {
    
    private string nextPageLinkField;
    
    private string previousPageLinkField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("")]
    public string NextPageLink {
        get {
            return this.nextPageLinkField;
        }
        set {
            this.nextPageLinkField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("")]
    public string PreviousPageLink {
        get {
            return this.previousPageLinkField;
        }
        set {
            this.previousPageLinkField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class FoldersType {
    
    private FolderType folderField;

    public FolderType Folder {
        get {
            return this.folderField;
        }
        set {
            this.folderField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class FolderType {
    
    private FolderType[] folderField;

    private FolderDocumentType[] documentField;
    
    private string folderNameField;
    
    private string folderParentNameField;

    [System.Xml.Serialization.XmlElementAttribute("Folder")]
    public FolderType[] Folder {
        get {
            return this.folderField;
        }
        set {
            this.folderField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute("Document")]
    public FolderDocumentType[] Document {
        get {
            return this.documentField;
        }
        set {
            this.documentField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FolderName {
        get {
            return this.folderNameField;
        }
        set {
            this.folderNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FolderParentName {
        get {
            return this.folderParentNameField;
        }
        set {
            this.folderParentNameField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class FolderDocumentType {

    private string docIdField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DocId {
        get {
            return this.docIdField;
        }
        set {
            this.docIdField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class LocationType {
    
    private string custodianField;
    
    private string locationURIField;
    
    private string descriptionField;

    public string Custodian {
        get {
            return this.custodianField;
        }
        set {
            this.custodianField = value;
        }
    }
    
    public string LocationURI {
        get {
            return this.locationURIField;
        }
        set {
            this.locationURIField = value;
        }
    }
    
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ReviewType {
    
    private TagType[] tagField;
    
    private long reviewIdField;
    
    private bool reviewIdFieldSpecified;

    [System.Xml.Serialization.XmlElementAttribute("Tag")]
    public TagType[] Tag {
        get {
            return this.tagField;
        }
        set {
            this.tagField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public long ReviewId {
        get {
            return this.reviewIdField;
        }
        set {
            this.reviewIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReviewIdSpecified {
        get {
            return this.reviewIdFieldSpecified;
        }
        set {
            this.reviewIdFieldSpecified = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class DocumentFile {
    
    private object[] itemsField;

    private string fileTypeField;

    [System.Xml.Serialization.XmlElementAttribute("ExternalFile", typeof(DocumentFileExternalFile))]
    [System.Xml.Serialization.XmlElementAttribute("InlineContent", typeof(string), IsNullable = true)]
    public object[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FileType {
        get {
            return this.fileTypeField;
        }
        set {
            this.fileTypeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class DocumentFileExternalFile {
    
    private string filePathField;
    
    private string fileNameField;
    
    private string fileSizeField;
    
    private string hashField;
    
    private string mergeFileNumField;
    
    private string mergeFileCountField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FilePath {
        get {
            return this.filePathField;
        }
        set {
            this.filePathField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FileName {
        get {
            return this.fileNameField;
        }
        set {
            this.fileNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
    public string FileSize {
        get {
            return this.fileSizeField;
        }
        set {
            this.fileSizeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Hash {
        get {
            return this.hashField;
        }
        set {
            this.hashField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
    public string MergeFileNum {
        get {
            return this.mergeFileNumField;
        }
        set {
            this.mergeFileNumField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
    public string MergeFileCount {
        get {
            return this.mergeFileCountField;
        }
        set {
            this.mergeFileCountField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class RelatedDocumentsTypeRelationship : RelationType {
}
