using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// JSON text to and from object maps. Decode gives null for text that is not one JSON object.
/// </summary>
public class HLNetJSONSerializer
{
    public static string Encode(HLNetObjectMap objectMap)
    {
        return objectMap == null ? null : objectMap.JSONObject.ToString(Formatting.None);
    }

    public static T Decode<T>(string text) where T : HLNetObjectMap
    {
        try
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
            {
                // Strings stay strings: no date conversion.
                reader.DateParseHandling = DateParseHandling.None;
                return new HLNetObjectMap(JObject.Load(reader)) as T;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static T Decode<T>(byte[] bytes) where T : HLNetObjectMap
    {
        return bytes == null ? null : Decode<T>(Encoding.UTF8.GetString(bytes));
    }
}
