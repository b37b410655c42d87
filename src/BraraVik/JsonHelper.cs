/*
 * Thin wrappers over Json.NET's JsonConvert that serialize an object with a chosen formatting and
 * converters, and deserialize text to a given type.
 */
using Newtonsoft.Json;

namespace BraraVik.Json
{
    /// <summary>
    /// JSON序列化
    /// </summary>
    public static class JsonHelper
    {
        public static string SerializeToString(object o, Formatting formatting, params JsonConverter[] converters)
        {
            return JsonConvert.SerializeObject(o, formatting, converters);
        }

        public static T DeserializeFromString<T>(string str)
        {
            return JsonConvert.DeserializeObject<T>(str);
        }
    }
}
