// Stand-in for the Firebase SDK (Firebase.Database): how values are stored (normalised as the service stores them), ordered and handed back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    /// <summary>
    /// A node is null (absent), a leaf (string, bool, long, double) or a Dictionary&lt;string, object&gt;
    /// of non-empty children. Whole numbers are kept as long, other numbers as double; lists become
    /// children "0", "1", ...; null children and empty maps are not kept.
    /// </summary>
    internal static class DataNode
    {
        internal static string[] ParsePath(string path, bool allowInfo)
        {
            var parts = new List<string>();
            if (path != null)
            {
                foreach (var part in path.Split('/'))
                {
                    if (part.Length == 0)
                        continue;
                    if (!(allowInfo && parts.Count == 0 && part == ".info"))
                        ValidateKey(part, path);
                    parts.Add(part);
                }
            }
            return parts.ToArray();
        }

        internal static void ValidateKey(string key, string context)
        {
            if (string.IsNullOrEmpty(key))
                throw new DatabaseException("Invalid key: empty key in " + context);
            // Key length is not checked, where the service rejects keys longer than 768 bytes of
            // UTF-8.
            foreach (char c in key)
            {
                if (c == '.' || c == '#' || c == '$' || c == '[' || c == ']' || c == '/' || c < 32 || c == 127)
                    throw new DatabaseException("Invalid key \"" + key + "\" in " + context + ": keys must not contain '/', '.', '#', '$', '[', ']' or control characters");
            }
        }

        internal static object Normalize(object value)
        {
            if (value == null)
                return null;
            if (value is string || value is bool)
                return value;
            if (value is JToken)
                return FromJson((JToken)value);
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is ulong)
            {
                ulong u = (ulong)value;
                return u <= long.MaxValue ? (object)(long)u : (double)u;
            }
            if (value is float || value is double || value is decimal)
                return Number(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            var dict = value as IDictionary;
            if (dict != null)
            {
                var node = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in dict)
                {
                    string key = Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
                    ValidateKey(key, "a map value");
                    object child = Normalize(entry.Value);
                    if (child != null)
                        node[key] = child;
                }
                return node.Count == 0 ? null : node;
            }
            var list = value as IEnumerable;
            if (list != null)
            {
                var node = new Dictionary<string, object>();
                int i = 0;
                foreach (object item in list)
                {
                    object child = Normalize(item);
                    if (child != null)
                        node[i.ToString(CultureInfo.InvariantCulture)] = child;
                    i++;
                }
                return node.Count == 0 ? null : node;
            }
            throw new DatabaseException("Failed to parse node with class " + value.GetType().FullName);
        }

        internal static object FromJson(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.String:
                case JTokenType.Date:
                case JTokenType.Guid:
                case JTokenType.Uri:
                case JTokenType.TimeSpan:
                    return token.Type == JTokenType.String ? (string)token : token.ToString();
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Integer:
                {
                    object v = ((JValue)token).Value;
                    if (v is System.Numerics.BigInteger)
                        return Number((double)(System.Numerics.BigInteger)v);
                    return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                }
                case JTokenType.Float:
                    return Number((double)token);
                case JTokenType.Object:
                {
                    var node = new Dictionary<string, object>();
                    foreach (var prop in ((JObject)token).Properties())
                    {
                        ValidateKey(prop.Name, "JSON");
                        object child = FromJson(prop.Value);
                        if (child != null)
                            node[prop.Name] = child;
                    }
                    return node.Count == 0 ? null : node;
                }
                case JTokenType.Array:
                {
                    var node = new Dictionary<string, object>();
                    int i = 0;
                    foreach (var item in (JArray)token)
                    {
                        object child = FromJson(item);
                        if (child != null)
                            node[i.ToString(CultureInfo.InvariantCulture)] = child;
                        i++;
                    }
                    return node.Count == 0 ? null : node;
                }
                default:
                    throw new DatabaseException("Unsupported JSON value: " + token.Type);
            }
        }

        private static object Number(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
                throw new DatabaseException("Invalid number: " + d.ToString(CultureInfo.InvariantCulture));
            if (Math.Floor(d) == d && d >= long.MinValue && d <= long.MaxValue)
                return (long)d;
            return d;
        }

        internal static object Copy(object node)
        {
            var dict = node as Dictionary<string, object>;
            if (dict == null)
                return node;
            var copy = new Dictionary<string, object>(dict.Count);
            foreach (var pair in dict)
                copy[pair.Key] = Copy(pair.Value);
            return copy;
        }

        internal static object Get(object node, string[] path, int from)
        {
            for (int i = from; i < path.Length && node != null; i++)
            {
                var dict = node as Dictionary<string, object>;
                object child = null;
                if (dict == null || !dict.TryGetValue(path[i], out child))
                    return null;
                node = child;
            }
            return node;
        }

        /// <summary>Returns the node after writing value at path below it; emptied maps disappear.</summary>
        internal static object Set(object node, string[] path, int i, object value)
        {
            // Depth is not limited here, where the service refuses data nested more than 32 levels
            // deep.
            if (i == path.Length)
                return value;
            var dict = node as Dictionary<string, object>;
            if (dict == null)
            {
                if (value == null)
                    return node;
                dict = new Dictionary<string, object>();
            }
            object existing;
            dict.TryGetValue(path[i], out existing);
            object child = Set(existing, path, i + 1, value);
            if (child == null)
                dict.Remove(path[i]);
            else
                dict[path[i]] = child;
            return dict.Count == 0 ? null : dict;
        }

        /// <summary>The value handed to the game: leaves as they are, maps as Dictionary&lt;string, object&gt;
        /// in the given order (else key order), maps whose keys are mostly 0..n as List&lt;object&gt;.</summary>
        internal static object Export(object node, IList<string> order)
        {
            var dict = node as Dictionary<string, object>;
            if (dict == null)
                return node;
            int max = -1;
            bool arrayLike = true;
            foreach (var key in dict.Keys)
            {
                int index;
                if (!IsIndex(key, out index))
                {
                    arrayLike = false;
                    break;
                }
                max = Math.Max(max, index);
            }
            if (arrayLike && max < 2 * dict.Count)
            {
                var list = new List<object>(max + 1);
                for (int i = 0; i <= max; i++)
                {
                    object child;
                    dict.TryGetValue(i.ToString(CultureInfo.InvariantCulture), out child);
                    list.Add(Export(child, null));
                }
                return list;
            }
            var result = new Dictionary<string, object>(dict.Count);
            foreach (var key in order ?? SortedKeys(dict))
                result[key] = Export(dict[key], null);
            return result;
        }

        private static bool IsIndex(string key, out int index)
        {
            index = -1;
            if (key.Length == 0 || (key.Length > 1 && key[0] == '0'))
                return false;
            foreach (char c in key)
                if (c < '0' || c > '9')
                    return false;
            return int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out index);
        }

        internal static List<string> SortedKeys(Dictionary<string, object> dict)
        {
            var keys = new List<string>(dict.Keys);
            keys.Sort(CompareKeys);
            return keys;
        }

        /// <summary>Keys that are 32-bit integers come first, in numeric order; then the rest, ordinally.</summary>
        internal static int CompareKeys(string a, string b)
        {
            if (a == b)
                return 0;
            int ia, ib;
            bool na = IsIntKey(a, out ia), nb = IsIntKey(b, out ib);
            if (na && nb)
                return ia != ib ? ia.CompareTo(ib) : a.Length.CompareTo(b.Length);
            if (na)
                return -1;
            if (nb)
                return 1;
            return string.CompareOrdinal(a, b);
        }

        private static bool IsIntKey(string key, out int value)
        {
            return int.TryParse(key, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)
                && value.ToString(CultureInfo.InvariantCulture) == key;
        }

        /// <summary>Order of values: absent, false, true, numbers (ascending), strings (ordinal), maps.</summary>
        internal static int CompareValues(object a, object b)
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb)
                return ra.CompareTo(rb);
            if (ra == 3)
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            if (ra == 4)
                return string.CompareOrdinal((string)a, (string)b);
            return 0;
        }

        private static int Rank(object v)
        {
            if (v == null)
                return 0;
            if (v is bool)
                return (bool)v ? 2 : 1;
            if (v is long || v is double)
                return 3;
            if (v is string)
                return 4;
            return 5;
        }
    }
}
