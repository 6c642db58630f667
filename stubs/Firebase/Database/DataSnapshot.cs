// Stand-in for the Firebase SDK (Firebase.Database): an immutable copy of the data at a location (or a query's share of it).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Firebase.Database
{
    public sealed class DataSnapshot
    {
        private readonly object data;
        private readonly List<string> order;

        /// <summary>data is a private copy; order gives the children's order for a query result (else key order).</summary>
        internal DataSnapshot(DatabaseReference reference, object data, List<string> order)
        {
            Reference = reference;
            this.data = data;
            var dict = data as Dictionary<string, object>;
            this.order = dict == null ? null : (order ?? DataNode.SortedKeys(dict));
        }

        public DatabaseReference Reference { get; private set; }

        public string Key
        {
            get { return Reference.Key; }
        }

        public bool Exists
        {
            get { return data != null; }
        }

        /// <summary>bool, string, long, double, Dictionary&lt;string, object&gt; or List&lt;object&gt;; null when absent.</summary>
        public object Value
        {
            get { return DataNode.Export(data, order); }
        }

        public object GetValue(bool useExportFormat)
        {
            return Value;
        }

        public bool HasChildren
        {
            get { return order != null && order.Count > 0; }
        }

        public long ChildrenCount
        {
            get { return order == null ? 0 : order.Count; }
        }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var result = new List<DataSnapshot>();
                if (order != null)
                {
                    var dict = (Dictionary<string, object>)data;
                    foreach (var key in order)
                        result.Add(new DataSnapshot(Reference.Child(key), dict[key], null));
                }
                return result;
            }
        }

        public DataSnapshot Child(string path)
        {
            string[] parts = DataNode.ParsePath(path, false);
            return new DataSnapshot(Reference.Child(path), DataNode.Get(data, parts, 0), null);
        }

        public bool HasChild(string path)
        {
            return DataNode.Get(data, DataNode.ParsePath(path, false), 0) != null;
        }

        /// <summary>The data as JSON, as the service sends it; null when absent.</summary>
        public string GetRawJsonValue()
        {
            return data == null ? null : JsonConvert.SerializeObject(Value);
        }

        public override string ToString()
        {
            return "DataSnapshot { key = " + Key + ", value = " + GetRawJsonValue() + " }";
        }
    }
}
