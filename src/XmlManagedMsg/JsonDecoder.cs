using Newtonsoft.Json;

namespace XmlManagedMsg
{
    public static class JsonDecoder
    {
        /// <summary>
        /// Fills target from the JSON text and returns it.
        /// </summary>
        public static object ReadJson(string json, object target)
        {
            JsonConvert.PopulateObject(json, target);
            return target;
        }
    }
}
