/*
 * Deserializes JSON text into T using Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace E9.Util
{
    public static class JsonHelper
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
