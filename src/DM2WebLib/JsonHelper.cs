/*
 * Thin wrappers over Newtonsoft.Json with its default settings. JsonDeserialize lets a JSON string
 * call Deserialize as an extension.
 */
using Newtonsoft.Json;

namespace DM2WebLib
{
    public static class JsonHelper
    {
        public static string SerializeJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static T JsonDeserialize<T>(this string json)
        {
            return Deserialize<T>(json);
        }
    }
}
