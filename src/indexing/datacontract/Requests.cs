/*
 * Declares the data-contract shapes for creating and deleting index collections and for schema
 * changes. Each [DataMember] field is read and written by DataContract serialization under its own
 * field name, so renaming a field changes the wire format. IndexingUtil.GetCollectionRequest
 * consumes CollectionReq and NameValuePair, and IndexingUtil.GetErrorObj builds ErrorInfo. Schema
 * requests group static-field, dynamic-field and copy-field edits for one collection, and
 * SchemaError pairs an HTTP status code with an ErrorInfo.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Net;

namespace com.pelvevel.biz.indexing.datacontract
{
    using DM2ContentIndexingMsg;
    using System.Collections.Concurrent;

    class IndexingDC
    {
    }

    /// <summary>
    /// IndexingUtil.GetErrorObj fills both members and logs them at debug level 1 before returning
    /// the object.
    /// </summary>
    [DataContract]
    public class ErrorInfo
    {
        [DataMember]
        public int errorCode;

        [DataMember]
        public string errorMsg;
    }

    /// <summary>
    /// When IndexingUtil.AddNamePair builds these, it drops entries whose name or value is null or
    /// whitespace and keeps only the first entry for a given name.
    /// </summary>
    [DataContract]
    public class NameValuePair
    {
        [DataMember]
        public string name;

        [DataMember]
        public string value;
    }

    #region Cloud requests

    [DataContract]
    public class RoleCollectionReq
    {
        [DataMember]
        public int cloudId;

        [DataMember]
        public int indexServerClientId;

        [DataMember]
        public string roleName; //Source or role type

        [DataMember]
        public string clientName;

        [DataMember]
        public List<NameValuePair> additionalCollectionProperty;
    }

    [DataContract]
    public class CollectionReq
    {
        /// <summary>
        /// When this is 0 and indexServerClientId is positive, GetCollectionRequest looks up the
        /// cloud id from the client id and writes it back into this field.
        /// </summary>
        [DataMember]
        public int cloudId;

        [DataMember]
        public int indexServerClientId;

        [DataMember]
        public string collectionName;

        /// <summary>
        /// GetCollectionRequest falls back to collectionName when this is null or whitespace.
        /// </summary>
        [DataMember]
        public string dataSourceName;

        /// <summary>
        /// Together with subSourceType, this selects the role collection when the caller passes
        /// none, and the internal request then takes its source types from that role collection
        /// rather than from here.
        /// </summary>
        [DataMember]
        public DM2ContentIndexingMsg.CloudSourceType sourceType;

        [DataMember]
        public DM2ContentIndexingMsg.CloudSubSourceType subSourceType;

        /// <summary>
        /// A value of zero or less lets GetCollectionRequest derive the factor from the role
        /// collection, the cloud's replication count property or a default of 1.
        /// </summary>
        [DataMember]
        public int replicationFactor;

        /// <summary>
        /// A value of zero or less falls back to the role collection's shard count, multiplied by
        /// the node count when its shard factor is EACH_NODE.
        /// </summary>
        [DataMember]
        public int numberOfShards;

        /// <summary>
        /// Appended only to the datasource properties, after the computed entries, so a name
        /// already present there is ignored. A non-blank DocumentRoutingField entry here also
        /// overrides the role collection's routing field.
        /// </summary>
        [DataMember]
        public List<NameValuePair> additionalCollectionProperty;

        /// <summary>
        /// When true, GetCollectionRequest sets additionalFlags with only reuseDataSourceIfExists
        /// set; when false, additionalFlags stays null.
        /// </summary>
        [DataMember]
        public bool reuseIfExists;
    }

    [DataContract]
    public class CollectionResp
    {
        [DataMember]
        public int datasourceId;

        [DataMember]
        public ErrorInfo error;
    }

    [DataContract]
    public class DeleteCollectionReq
    {
        [DataMember]
        public int datasourceId;

        [DataMember]
        public int cloudId;

        [DataMember]
        public bool forceDelete;

        [DataMember]
        public string collectionName;

        [DataMember]
        public DM2ContentIndexingMsg.CloudSourceType sourceType;

        [DataMember]
        public DM2ContentIndexingMsg.CloudSubSourceType subSourceType;

        [DataMember]
        public List<NameValuePair> collectionProperty;
    }

    #endregion Cloud requests

    #region Schema requests

    [DataContract]
    public class SchemaError
    {
        [DataMember]
        public List<string> custom;
        [DataMember]
        public System.Net.HttpStatusCode httpErrorCode;
        [DataMember]
        public ErrorInfo error;
    }

    [DataContract]
    public class SchemaRequest
    {
        [DataMember]
        public int datasourceId;

        [DataMember]
        public int cloudId;
        [DataMember]
        public string collectionName;

       
        /// <summary>
        /// Static fields, dynamic fields and copy-field rules travel in separate lists, so each
        /// kind is applied from its own list.
        /// </summary>
        [DataMember]
        public List<FieldObject> fieldObjects;
        [DataMember]
        public List<FieldObject> dynamicFieldObjects;
        [DataMember]
        public List<CopyFieldObject> copyFieldObjects;

        [DataMember]
        public AppMsg.IndexServerLanguage indexServerLanguage;
    }

    /// <summary>
    /// Describes copy-field edits for one source field, with the destination names to add and the
    /// ones to remove kept in separate lists.
    /// </summary>
    public class CopyFieldObject
    {
        [DataMember]
        public string fieldName;                //Name of field

        [DataMember]
        public int status;

        [DataMember]
        public List<string> addDestFieldNames;

        [DataMember]
        public List<string> removeDestFieldNames;
    }

    [DataContract]
    public class FieldType
    {
        [DataMember]
        public string fieldTypeName;
        [DataMember]
        public FieldOperationType operation;
        /// <summary>
        /// The type definition travels as a raw JSON string rather than as typed members.
        /// </summary>
        [DataMember]
        public string jsonTypeInfo;
        [DataMember]
        public int status;
        [DataMember]
        public int attribute;
    }


    [DataContract]
    public class FieldObject
    {

        [DataMember]
        public string fieldName;                //Name of field

        [DataMember]
        public FieldOperationType operation;    //Denotes Add, Replace, Delete, None operation

        [DataMember]
        public string datatype;                 //Datatype of field

        [DataMember]
        public FeatureList features;            //List of features required on field

        [DataMember]
        public InternalFeatureList internalFeature;             // Indexby is internal feature

        [DataMember]
        public string defaultValue;             //Default value

        [DataMember]
        public int status;                      //Denotes error or success

        [DataMember]
        public int attribute;

    }

    #endregion Schema requests
}
