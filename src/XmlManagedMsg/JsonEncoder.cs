/*
 * Serializes any object to JSON text with Json.NET; the flags choose indented output and whether
 * members holding null are left out.
 */
using Newtonsoft.Json;

namespace XmlManagedMsg
{
    public static class JsonEncoder
    {
        public static string encode(object obj, bool indented, bool ignoreNulls)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include
            };
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None, settings);
        }
    }
}
