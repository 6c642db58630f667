// Stand-in for the Firebase SDK (Firebase.Database): queries (order, range, limit) evaluated for real on the in-memory tree, reads (pending while offline) and listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Firebase.Database
{
    // Inside the namespace so that it wins over the game's own global class Task.
    using System.Threading.Tasks;

    public class Query
    {
        internal readonly FirebaseDatabase db;
        internal readonly string[] path;
        internal readonly QueryParams qp;

        internal Query(FirebaseDatabase db, string[] path, QueryParams qp)
        {
            this.db = db;
            this.path = path;
            this.qp = qp ?? new QueryParams();
        }

        public DatabaseReference Reference
        {
            get { return new DatabaseReference(db, path); }
        }

        /// <summary>Raised once with the current data when a handler is added, then after each change to it.</summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { db.Store.AddListener(this, value, null); }
            remove { db.Store.RemoveListener(this, value, null); }
        }

        /// <summary>Raised for each child present when a handler is added, then for each child that appears.</summary>
        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            // Only ValueChanged and ChildAdded exist here. The SDK's Query also raises
            // ChildChanged, ChildRemoved and ChildMoved, which this stub does not offer.
            add { db.Store.AddListener(this, null, value); }
            remove { db.Store.RemoveListener(this, null, value); }
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            if (Offline)
                return new TaskCompletionSource<DataSnapshot>().Task;
            return Task.FromResult(db.Store.Read(this));
        }

        public Query OrderByChild(string path)
        {
            return With(p => { p.order = QueryParams.Order.Child; p.childPath = DataNode.ParsePath(path, false); });
        }

        public Query OrderByKey()
        {
            return With(p => p.order = QueryParams.Order.Key);
        }

        public Query OrderByValue()
        {
            return With(p => p.order = QueryParams.Order.Value);
        }

        public Query OrderByPriority()
        {
            return With(p => p.order = QueryParams.Order.Priority);
        }

        public Query LimitToFirst(int limit)
        {
            return With(p => { p.limitFirst = limit; p.limitLast = 0; });
        }

        public Query LimitToLast(int limit)
        {
            return With(p => { p.limitLast = limit; p.limitFirst = 0; });
        }

        public Query StartAt(string value) { return Start(value, null); }
        public Query StartAt(double value) { return Start(Num(value), null); }
        public Query StartAt(bool value) { return Start(value, null); }
        public Query StartAt(string value, string childKey) { return Start(value, childKey); }
        public Query StartAt(double value, string childKey) { return Start(Num(value), childKey); }
        public Query StartAt(bool value, string childKey) { return Start(value, childKey); }

        public Query EndAt(string value) { return End(value, null); }
        public Query EndAt(double value) { return End(Num(value), null); }
        public Query EndAt(bool value) { return End(value, null); }
        public Query EndAt(string value, string childKey) { return End(value, childKey); }
        public Query EndAt(double value, string childKey) { return End(Num(value), childKey); }
        public Query EndAt(bool value, string childKey) { return End(value, childKey); }

        public Query EqualTo(string value) { return Equal(value, null); }
        public Query EqualTo(double value) { return Equal(Num(value), null); }
        public Query EqualTo(bool value) { return Equal(value, null); }
        public Query EqualTo(string value, string childKey) { return Equal(value, childKey); }
        public Query EqualTo(double value, string childKey) { return Equal(Num(value), childKey); }
        public Query EqualTo(bool value, string childKey) { return Equal(value, childKey); }

        public override string ToString()
        {
            var sb = new StringBuilder(db.Url);
            foreach (var part in path)
                sb.Append('/').Append(Uri.EscapeDataString(part));
            return sb.ToString();
        }

        /// <summary>No network (Application.internetReachability): nothing reaches the server, so
        /// reads and writes stay pending.</summary>
        internal static bool Offline
        {
            // The SDK applies a write to its local cache and raises the listeners at once even
            // without a connection, sending it to the server later. Here a write made while this
            // is true changes nothing and raises no event.
            get { return UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable; }
        }

        /// <summary>Identifies the location and the query, so a listener can be removed through another reference to it.</summary>
        internal string SpecKey
        {
            get { return string.Join("/", path) + "?" + qp.Describe(); }
        }

        private static object Num(double value)
        {
            return DataNode.Normalize(value);
        }

        private Query Start(object value, string key)
        {
            return With(p => p.start = new QueryParams.Bound(value, key));
        }

        private Query End(object value, string key)
        {
            return With(p => p.end = new QueryParams.Bound(value, key));
        }

        private Query Equal(object value, string key)
        {
            return With(p => { p.start = new QueryParams.Bound(value, key); p.end = new QueryParams.Bound(value, key); });
        }

        private Query With(Action<QueryParams> change)
        {
            var copy = qp.Clone();
            change(copy);
            return new Query(db, path, copy);
        }
    }

    /// <summary>What a query asks for; applied to a node's children by Apply.</summary>
    internal sealed class QueryParams
    {
        internal enum Order { Priority, Key, Value, Child }

        internal sealed class Bound
        {
            internal readonly object value;
            internal readonly string key;

            internal Bound(object value, string key)
            {
                this.value = value;
                this.key = key;
            }
        }

        internal Order order = Order.Priority;
        internal string[] childPath;
        internal Bound start;
        internal Bound end;
        internal int limitFirst;
        internal int limitLast;

        internal bool IsDefault
        {
            get { return order == Order.Priority && start == null && end == null && limitFirst == 0 && limitLast == 0; }
        }

        internal QueryParams Clone()
        {
            return (QueryParams)MemberwiseClone();
        }

        internal string Describe()
        {
            if (IsDefault)
                return string.Empty;
            return order + (childPath != null ? ":" + string.Join("/", childPath) : "")
                + "|s=" + Bound2String(start) + "|e=" + Bound2String(end)
                + "|f=" + limitFirst.ToString(CultureInfo.InvariantCulture) + "|l=" + limitLast.ToString(CultureInfo.InvariantCulture);
        }

        private static string Bound2String(Bound b)
        {
            if (b == null)
                return "-";
            return (b.value == null ? "null" : b.value.GetType().Name + ":" + Convert.ToString(b.value, CultureInfo.InvariantCulture)) + "," + (b.key ?? "-");
        }

        /// <summary>The children's keys in query order, filtered by the range, cut by the limit.
        /// Data kept here has no priorities, so priority order is key order.</summary>
        internal List<string> Apply(Dictionary<string, object> children)
        {
            var keys = new List<string>(children.Keys);
            keys.Sort((a, b) =>
            {
                int c = order == Order.Key ? 0 : DataNode.CompareValues(OrderValue(children, a), OrderValue(children, b));
                return c != 0 ? c : DataNode.CompareKeys(a, b);
            });
            var result = new List<string>(keys.Count);
            foreach (var key in keys)
            {
                if (start != null && Compare(children, key, start) < 0)
                    continue;
                if (end != null && Compare(children, key, end) > 0)
                    continue;
                result.Add(key);
            }
            if (limitFirst > 0 && result.Count > limitFirst)
                result.RemoveRange(limitFirst, result.Count - limitFirst);
            if (limitLast > 0 && result.Count > limitLast)
                result.RemoveRange(0, result.Count - limitLast);
            return result;
        }

        private object OrderValue(Dictionary<string, object> children, string key)
        {
            switch (order)
            {
                case Order.Key:
                    return key;
                case Order.Value:
                    return children[key];
                case Order.Child:
                    return DataNode.Get(children[key], childPath, 0);
                default:
                    return null;
            }
        }

        /// <summary>Where a child stands against a bound: below (-1), on (0) or above (1). A bound
        /// without a key takes in every key that has the bound's value.</summary>
        private int Compare(Dictionary<string, object> children, string key, Bound bound)
        {
            if (order == Order.Key)
                return DataNode.CompareKeys(key, Convert.ToString(bound.value, CultureInfo.InvariantCulture));
            int c = DataNode.CompareValues(OrderValue(children, key), bound.value);
            if (c != 0)
                return c;
            if (bound.key == null)
                return 0;
            return DataNode.CompareKeys(key, bound.key);
        }
    }
}
