/*
 * Defines the records sent to the compliance-audit data source. SearchPushData passes the Search
 * operation type to its base class and holds the user, job, timing, query and result fields.
 * DataCubeSearchPushData adds data source, handler, HTTP status and federation fields. The
 * property names match the entries in ComplianceReport's handler field list, and Json.NET
 * attributes control how some values are written.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using com.pelvevel.biz.security;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib.CVStruct;
using AppMsg;
using DM2ContentIndexingDataContract;
using CVCRISSchemaWrapper;
using cvOss;
using Newtonsoft.Json;

namespace com.pelvevel.biz.DM2Audit
{
    public class SearchPushData : BaseReportPushData
    {
        /// <summary>
        /// Starts at 0 rather than null, so a record whose response could not be parsed still has a
        /// hit count.
        /// </summary>
        public long? TotalHits { get; set; } = 0;
        public SearchPushData() 
            : base(ReportInfoOperationType.Search)
        {
        }

        public string UserName { get; set; }
        public string UserGuid { get; set; }
        public string SearchSourceType { get; set; }
        /// <summary>
        /// When JobId is null it is left out of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ulong? JobId { get; set; }
        /// <summary>
        /// Serialized with SolrDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(SolrDateTimeConverter))]
        public DateTime? SearchTime { get; set; }
        public string Keyword { get; set; }
        public double? QueryTimeInSeconds { get; set; }
        public long? FromOffSet { get; set; }
        public int? Rows { get; set; }
        public string SearchRequestId { get; set; }
        public string QuerySessionID { get; set; }
        public string QueryUrl { get; set; }
        public string SearchRequest { get; set; }
        /// <summary>
        /// AddInternal sets this only when a request object was supplied.
        /// </summary>
        public bool IsSearchReq { get; set; }
        public string RawQuery { get; set; }
        public List<string> TO { get; set; }
        public List<string> From { get; set; }
        public List<string> BCC { get; set; }
        public List<string> CC { get; set; }
        public List<string> Recipient { get; set; }
        public List<string> Subject { get; set; }
        public List<string> AttachmentName { get; set; }
        public List<string> EmailFolder { get; set; }
        public List<string> FileFolder { get; set; }
        public List<string> FileName { get; set; }
        public List<string> ClientName { get; set; }
        public List<string> EngineName { get; set; }
    }

    public class DataCubeSearchPushData : SearchPushData
    {
        /// <summary>
        /// DataSourceId and HandlerId are left out of the JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? DataSourceId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? HandlerId { get; set; }
        public string DataSourceName { get; set; }
        public string HandlerName { get; set; }
        public string HttpStatusCode { get; set; }
        public List<string> FederatedDataSources { get; set; }
        public List<string> FederatedHandlers { get; set; }
    }
}
