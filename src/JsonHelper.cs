/*
 * Deserializes a JSON array text into a typed list with Json.NET.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace HotWater
{
    public class JsonHelper
    {
        public static List<T> DeserializeJsonToList<T>(string json)
        {
            return JsonConvert.DeserializeObject<List<T>>(json);
        }
    }
}
