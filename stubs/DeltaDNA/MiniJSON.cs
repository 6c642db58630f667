// Stand-in for DeltaDNA's MiniJSON (DeltaDNA.MiniJSON.Json): hands on to Newtonsoft.Json and gives MiniJSON's shapes (Dictionary<string,object>, List<object>, long, double, string, bool, null).
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeltaDNA.MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text; null when the text is null or not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
            return ToPlain(token);
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dict[property.Name] = ToPlain(property.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Newtonsoft reads a string written as an ISO date as a date token, so in this
                    // stub it comes back reformatted in the current culture, unlike MiniJSON,
                    // which returns such a string exactly as written.
                    return token.ToString();
            }
        }
    }
}
