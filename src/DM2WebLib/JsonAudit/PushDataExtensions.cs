using Newtonsoft.Json.Linq;

namespace DM2WebLib.JsonAudit
{
    public static class PushDataExtensions
    {
        /// <summary>The record as a JSON object of its public properties.</summary>
        public static object GetJsonData(this IPushData data)
        {
            return JObject.FromObject(data);
        }
    }
}
