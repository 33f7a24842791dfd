using System;
using System.Collections.Generic;

// DCubeDataContract contains all the classes used to do search, including classes used for getting SolrServerInfo
// like solrurl, username, password and core name; for getting list of tags; for getting SearchParams for a core;
// for getting handlers; for making search request and getting response. All classes are declared as containers for
// data only; There's no access functions and get from Java object to DCubeDataContract classes or the other way around.
// Code changes in java side DataContract should be reflected here.
namespace com.pelvevel.biz.sea.DCubeDataContract
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Empty class; the data contracts are the other types in this namespace.
    /// </summary>
    public class DCubeDataContract
    {
    }

    /// <summary>
    /// A single key and value; nothing here prevents duplicate keys in a list of pairs.
    /// </summary>
    public class NameValuePair
    {
        public string key;
        public string value;
    }

    public class NameValuePairsLst
    {
        /// <summary>
        /// A list of rows, each row being its own list of key and value pairs.
        /// </summary>
        public List<List<NameValuePair>> nameValuePairsLst;
    }

    // DCubeSearchRequest - Populate SearchRequest using query and params 
    // Use the SearchRequest to make search using IRAPIResult.makeSearch()
    public class DCubeSearchRequest
    {
        // This is a list of key value pair parameters to solr
        public List<NameValuePair> searchParams;

        // Boolean flag to check if extended file security is supported
        public bool applyExtendedFileSecurity;

        // Entity Type of search
        public string entityType;

        // Entity Id of search the usage is decided based on entity type.
        public string entityId;

        public int dataSourceTypeId;

        public string handler;
    }

    public class HandlerInfo
    {
        public int version;
        public bool alwaysDecode;

        /// <summary>
        /// Parsed parameter maps keyed by parameter name; each name can carry several values,
        /// matching the multi-valued parameters the engine accepts.
        /// </summary>
        public Dictionary<string, List<string>> appendParams;
        public Dictionary<string, List<string>> invariantParams;
        public Dictionary<string, List<string>> defaultParams;

        /// <summary>
        /// Raw counterparts of the maps above.
        /// </summary>
        public List<string> rawAppendParams;
        public List<string> rawInvariantParams;
        public List<string> rawDefaultParams;
    }

    public class SearchHandlerInfo
    {
        public string handlerName;
        public int dataSourceId;
        public string dataSourceName;
        public DM2ContentIndexingMsg.SEDSType datasourceType;
        public int handlerId;

        public HandlerInfo handlerInfo;

        public int attribute;

        public enum Attribute
        {
            BackendHandler = 1,
            ListView = 2
        }
    }

    public class SearchHandlerInfoResp
    {
        public List<SearchHandlerInfo> handlerInfos;
        /// <summary>
        /// Responses in this file carry an Error next to their payload so that a failed call can
        /// still be returned as data.
        /// </summary>
        public DM2ContentIndexingMsg.Error error;
    }

    public class FederatedSearchViewInfo
    {
        public bool alwaysDecode;
        public List<int> searchViewIds;
        public Dictionary<string, List<string>> federatedParams;
        public string query;
        public bool isCloudMode;
    }

    public class FederatedSearchInfo
    {
        public bool alwaysDecode;
        public string federateSearchName;
        public int federateSearchId;
        public int dataSourceId;
        public string dataSourceName;
        public int handlerCount;

        // Used in search request.
        public List<SearchHandlerInfo> handlerInfos;

        public Dictionary<string, List<string>> federatedParams;

        public DM2ContentIndexingMsg.Error error;
    }

    // This is used by report viewer to get the entity metadata and use it to do search with additional details
    public class ReportSearchEntityInfo
    {
        public string entityId;
        public ReportType reportSearchType;
        public int nodeclientId;
    }

    // DynamicEntityInfo - This contain information about the EntityType and EntityId/Ids
    public class DynamicEntityInfo
    {
        // Entity Type of entity. Valid types are enumerated in EntityType.java
        public int entityType;

        // Entity id for entities with type that involves a single entity. Also, ALL for Cloud search.
        public string entityIds;

        // Handler name. DM2  Index handler name without prefix of "/DM2Index"
        public string handlerName;

        // Flag to indicate if extended file security algorithm should be applied with this entity.        
        public bool applyExtendedFileSecurityFilter;

        // Datasource type name it can be (DM2File/DM2Exchange/DM2Share)
        public string DatasourceTypeName;

        // Whether the request is for Virtual server datasource
        public bool isVirtualServerData;

        /// <summary>
        /// Initialised to an empty list so callers can add tags without a null check; tags are not
        /// part of the cache key built by ToString.
        /// </summary>
        public List<DM2ContentIndexingMsg.Tag> tags = new List<DM2ContentIndexingMsg.Tag>();

        /// <summary>
        /// The tag operation type is likewise left out of the cache key.
        /// </summary>
        public CommonMsg.OperationType TagOpType;

        // Whether the request is for reports
        public bool reportsSearch;

        // Is the entity type Global search    
        public bool isGlobalSearch
        {
            get
            {
                // The comparison ignores case, so "all", "All" and "ALL" all mark a global search;
                // a null entityIds gives false.
                return string.Equals(entityIds, "ALL", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Builds the cache key for this entity, so any two entities that must not share cached
        /// results have to differ in at least one field used here.
        /// </summary>
        public override string ToString()
        {
            string id = string.Empty;

            // The id list is normalised by BuildKeyForIDList with a comma separator, so the key
            // depends on that helper rather than on the raw entityIds text.
            id = DM2WebLib.Utils.StringUtil.BuildKeyForIDList(entityIds, ',');

            // Falls back to the plain number when entityType is not a defined EntityType value, so
            // unknown types still yield a distinct key.
            string entityTypeStr = entityType.ToString();
            if (Enum.IsDefined(typeof(CvEntitiesMsg.EntityType), entityType))
            {
                entityTypeStr = ((CvEntitiesMsg.EntityType)entityType).ToString();
            }

            // When a data source type name is present the key uses the numeric entityType, not the
            // enum name, and adds that name; the two key forms therefore never collide with each
            // other.
            if (!string.IsNullOrEmpty(DatasourceTypeName))
            {
                // Example: entityType 3, ids "5", handler "h", filter true, type "DM2File",
                // reports false gives "3_5_h_True_DM2File_False" (bool formatting follows the
                // current culture's ToString).
                return string.Format("{0}_{1}_{2}_{3}_{4}_{5}", entityType, id, handlerName, applyExtendedFileSecurityFilter, DatasourceTypeName, this.reportsSearch);
            }

            // Without a data source type the key has five parts, for example "3_5_h_True_False",
            // or the enum name in place of 3 when it is defined.
            return string.Format("{0}_{1}_{2}_{3}_{4}", entityTypeStr, id, handlerName, applyExtendedFileSecurityFilter, reportsSearch);
        }
    }

    // FederatedSearchInfos -  Holds an error and list of FederatedSearchInfo
    // Error is populated if the search is remote and fails to populate datasource info.
    // FederatedSearchInfo contains detailed information to create SolrServerInfo on cloud side.
    public class FederatedSearchInfos
    {
        // Collection of FederatedSearchInfo. 
        public List<FederatedSearchInfo> federatedSearchInfos;
        // Error, if remote search fails.
        public DM2ContentIndexingMsg.Error error;
    }

    public class SearchParam
    {
        public string paramName;
        public int attribute;
        public bool isMultiValued;
        public bool disable;
        public ParamContainers defaultContainer;
        public List<ParamContainers> containers;
    }

    public class SearchParams
    {
        public Dictionary<string, SearchParam> searchParams;

        public DM2ContentIndexingMsg.Error error;
    }

    public class DBSearchHandler
    {
        public HandlerInfo inputHandler;
        public string query;
        public List<string> dynamicVariable;
    }

    public class DataSourceType
    {
        public int typeId;
        public string typeGuid;
        public string typeName;
        public string parentTypeGuid;
        public string parentTypeName;
        public int status;
        public int attribute;
    }

    public class DataSourceTypes
    {
        public System.Collections.Generic.List<DataSourceType> types;
    }

    public class DataSourceBasicInfo
    {
        public List<DataSourceInfo> datasources;
        public DM2ContentIndexingMsg.Error error;
    }

    public class DataSourceInfoWrap
    {
        public DataSourceInfo datasource;
        public DM2ContentIndexingMsg.Error error;
    }

    // Holds the DCube datasource information
    public class DataSourceInfo
    {
        public int dataSourceId;
        public string dataSourceName;
        public string displayName;
        public DM2ContentIndexingMsg.SEDSType dataSourceType;
        public int coreId;
        public int cloudID;
        public int clientId;
        public string coreName;
        public string actualCoreName;
        public int dataSourceAttribute;
        public int coreAttribute;
        // Used for federated calls to confirm if the data source exists.
        public string solrUrl;

        /// <summary>
        /// A set, so each permission id is held at most once.
        /// </summary>
        public HashSet<int> permissionIds;
        public int multinodeDSId;
    }

    // class to hold list of parameters coming from UI to eninge for job submit.
    public class JobRequestParams
    {
        public List<NameValuePair> solrParamList;
        public List<NameValuePair> crawlParamList;
    }

    // class to hold commcell request
    public class SECommcell
    {
        public int id;
        public int clientId;
        public string aliasName;

        public string CCHostName;
        public string csGUID;
        public int flags;
        public string sqlInstance;
        public string sqlAccessInfo;
        public string ProxyClientName;
        public string ProxyHostName;
        public int ProxyPortNumber;
        public int RemoteRegistered;
        public int CommcellId;
        public string WebconsoleUrl;
    }

    // class to hold commcell credentials
    public class SECommcellInfoResp
    {
        public List<SECommcell> commcellList;

        public DM2ContentIndexingMsg.Error error;
    }

    /// <summary>
    /// httpStatus and responseString hold the raw outcome of a post; error carries a failure
    /// reported separately.
    /// </summary>
    public class PostDataResp
    {
        public int httpStatus;
        public string responseString;
        public DM2ContentIndexingMsg.Error error;
    }
}
