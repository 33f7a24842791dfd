using System.Xml.Serialization;
using System.ComponentModel;
using System;

using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class Root {
    
    private BatchType[] batchField;
    
    private string majorVersionField;
    
    private string minorVersionField;
    
    private string descriptionField;
    
    private Action dataInterchangeTypeField;

    private string caseIdField;
    
    private string rootFilePathField;
    
    private string localeField;

    private PageInfo pageInfo;

    [XmlElement("PageInformation")]
    public PageInfo PageInformation
    {
        get { return this.pageInfo; }
        set { this.pageInfo = value; }
    }
    
    public Root() {
        this.majorVersionField = "1";
        this.minorVersionField = "0";
        this.dataInterchangeTypeField = Action.Update;
        this.localeField = "US";
    }
    
    [System.Xml.Serialization.XmlElementAttribute("Batch")]
    public BatchType[] Batch {
        get {
            return this.batchField;
        }
        set {
            this.batchField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
    [System.ComponentModel.DefaultValueAttribute("1")]
    public string MajorVersion {
        get {
            return this.majorVersionField;
        }
        set {
            this.majorVersionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
    [System.ComponentModel.DefaultValueAttribute("0")]
    public string MinorVersion {
        get {
            return this.minorVersionField;
        }
        set {
            this.minorVersionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(Action.Update)]
    public Action DataInterchangeType {
        get {
            return this.dataInterchangeTypeField;
        }
        set {
            this.dataInterchangeTypeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string CaseId {
        get {
            return this.caseIdField;
        }
        set {
            this.caseIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string RootFilePath {
        get {
            return this.rootFilePathField;
        }
        set {
            this.rootFilePathField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("US")]
    public string Locale {
        get {
            return this.localeField;
        }
        set {
            this.localeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class BatchType {
    
    private DocumentType[] documentsField;
    
    private RelatedDocumentsTypeRelationship[] relationshipsField;
    
    private FoldersType foldersField;
    
    private object customBatchInfoField;
    
    private string nameField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("Document", IsNullable=false)]
    public DocumentType[] Documents {
        get {
            return this.documentsField;
        }
        set {
            this.documentsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("Relationship", IsNullable=false)]
    public RelatedDocumentsTypeRelationship[] Relationships {
        get {
            return this.relationshipsField;
        }
        set {
            this.relationshipsField = value;
        }
    }
    
    public FoldersType Folders {
        get {
            return this.foldersField;
        }
        set {
            this.foldersField = value;
        }
    }
    
    public object CustomBatchInfo {
        get {
            return this.customBatchInfoField;
        }
        set {
            this.customBatchInfoField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}
