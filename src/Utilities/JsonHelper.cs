/*
 * Extension methods that convert between objects and JSON text with Newtonsoft.Json's default
 * settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mirara.Utilities
{
    public static class JsonHelper
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static List<T> JonsToList<T>(this string Json)
        {
            return JsonConvert.DeserializeObject<List<T>>(Json);
        }
    }
}
