/*
 * Declares three serializable data contracts: a schema response pairing schema info with error
 * info, a configuration request keyed by datasource id, and leader node details with client id,
 * host name and server URL.
 */
using CVInfoRetrievalService.DataContract;
using System.Runtime.Serialization;
using System.ServiceModel;
using com.pelvevel.biz.legacy;
using Newtonsoft.Json;
using DM2WebLib;

namespace com.pelvevel.biz.indexing.datacontract
{
    /// <summary>
    /// Only fields marked DataMember are serialized, so a new field left unmarked is dropped from
    /// the wire form.
    /// </summary>
    [DataContract]
    public class SchemaResponse
    {
        [DataMember]
        public SchemaInfo schemaInfo;
        [DataMember]
        public ErrorInfo error;
    }

    [DataContract]
    public class ConfigRequest
    {
        [DataMember]
        public int datasourceId;
        [DataMember]
        public ConfigRequestWrapper requestWrapper;
    }

    [DataContract]
    public class LeaderNodeInfo
    {
        [DataMember]
        public int clientId;
        [DataMember]
        public string hostName;
        [DataMember]
        public string serverUrl;
    }
}
