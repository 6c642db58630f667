// Stand-in for JsonFx (JsonFx.Json.JsonReader): hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    /// <summary>
    /// Parses with Newtonsoft.Json. Untyped targets (object, Dictionary&lt;string, object&gt;) get
    /// JsonFx's plain shapes: strings kept as written (no date parsing), objects as Dictionary&lt;string, object&gt;, arrays as object[], whole
    /// numbers as int (long when too big), other numbers as double. Typed targets are filled by
    /// Newtonsoft.Json's own mapping.
    /// </summary>
    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            return (T)Read(value, typeof(T));
        }

        static object Read(string value, Type type)
        {
            if (string.IsNullOrEmpty(value)) return null;
            JToken token;
            using (var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None })
                token = JToken.ReadFrom(reader);
            if (type == null || type.IsAssignableFrom(typeof(Dictionary<string, object>)) || type == typeof(object[]))
                return Plain(token);
            return token.ToObject(type);
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dict[property.Name] = Plain(property.Value);
                    return dict;
                case JTokenType.Array:
                    var array = (JArray)token;
                    var items = new object[array.Count];
                    for (int i = 0; i < items.Length; i++) items[i] = Plain(array[i]);
                    return items;
                case JTokenType.Integer:
                    long whole = token.Value<long>();
                    if (whole >= int.MinValue && whole <= int.MaxValue) return (int)whole;
                    return whole;
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.Value<string>();
            }
        }
    }
}
