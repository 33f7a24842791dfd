/*
 * Forms the base of one audit record that is turned into JSON. GetJsonData serializes the public
 * properties, leaves out nulls, and puts AdditionalDynamicFields entries at the top level. The
 * operation type and index time are fixed at construction; the process and machine fields come
 * from the BaseDCAuditReport statics; contentid is new on every read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace com.pelvevel.biz.DM2Audit
{
    public abstract class BaseReportPushData : DM2WebLib.JsonAudit.IPushData
    {
        DateTime _reportIndexTime;
        ReportInfoOperationType _operationType;

        public BaseReportPushData(ReportInfoOperationType operationType)
        {
            // UTC is captured so the literal Z added by SolrDateTimeConverter matches the value.
            _reportIndexTime = DateTime.UtcNow;
            _operationType = operationType;
        }

        public string OperationType
        {
            get
            {
                return _operationType.ToString();
            }
        }

        [JsonConverter(typeof(SolrDateTimeConverter))]
        public DateTime ReportIndexTime
        {
            get
            {
                return _reportIndexTime;
            }
        }

        public string ProcessName
        {
            get
            {
                return BaseDCAuditReport.CURRENT_PROCESSNAME;
            }
        }

        public int ProcessId
        {
            get
            {
                return BaseDCAuditReport.CURRENT_PROCESSID;
            }
        }

        public string MachineName
        {
            get
            {
                return BaseDCAuditReport.CURRENT_MACHINENAME;
            }
        }

        /// <summary>
        /// A new GUID is made on each read, so serializing the same record twice gives two
        /// different ids.
        /// </summary>
        public string contentid
        {
            get
            {
                return Guid.NewGuid().ToString();
            }
        }

        public int ThreadId { get; set; }
        public string LoggedInUser { get; set; }
        public string LoggedInUserGuid { get; set; }
        public int? LoggedInUserId { get; set; }
        public string LoggedInEmail { get; set; }
        /// <summary>
        /// Newtonsoft writes these entries as top-level JSON properties beside the fixed ones, not
        /// as a nested object.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> AdditionalDynamicFields { get; set; }
        public string SourceViaUrl { get; set; }

        public string ClientAddress { get; set; }

        public JObject GetJsonData()
        {
            // Unset nullable or reference properties such as LoggedInUserId or ClientAddress are
            // left out of the JSON rather than written as null.
            return JObject.FromObject(this, new JsonSerializer { Formatting = Formatting.None, NullValueHandling = NullValueHandling.Ignore, });
        }
    }

    internal class SolrDateTimeConverter : IsoDateTimeConverter
    {
        public SolrDateTimeConverter()
        {
            // Formats to whole seconds; T and Z are not format specifiers, so they are copied as
            // literal characters, and fractional seconds are dropped.
            base.DateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        }
    }
}
