using System;

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.1432")]
public enum Action
{
    Update,
    Delete
}
public struct CIEngineVersion
{
    public const string SOLR1 = "Solr 1.0";
    public const string SOLR11 = "Solr 1.1";
    public const string CJK43 = "CJKSolr 4.3";
    public const string ANALYTICS1 = "Analytics 1.0"; //for CVA
    public const string DOWNLOADCENTER1 = "DC 1.0"; // for Download Center
}
[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.1432")]
public enum DataType
{
    Text,
    Integer,
    DateTime,
    Decimal,
    Boolean,
    LongInteger,
    LongText
}
public struct ConfigConstants
{
    public const string USERNAME = "Username";
    public const string PASSWORD = "Password";
    public const string DOMAIN = "Domain";

}
[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.1432")]
public enum RelationshipType
{
    Attachment,
    Container,
    Discussion,
    Embedded,
    NearDupe
}


public enum TokenType
{
    DM2,
    QSDK,
    QSDKONLY,
    SAMLTOKEN,
    Unknown
}
