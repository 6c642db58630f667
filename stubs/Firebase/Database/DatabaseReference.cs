// Stand-in for the Firebase SDK (Firebase.Database): a location in the in-memory tree and the writes to it (pending while offline).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    // Inside the namespace so that it wins over the game's own global class Task.
    using System.Threading.Tasks;

    /// <summary>Writes are applied at once and their tasks come back completed; listeners on the
    /// changed locations are told before the write call returns. With no network (Query.Offline)
    /// nothing is written and the task stays pending.</summary>
    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase db, string[] path) : base(db, path, null)
        {
        }

        public string Key
        {
            get { return path.Length == 0 ? null : path[path.Length - 1]; }
        }

        public FirebaseDatabase Database
        {
            get { return db; }
        }

        public DatabaseReference Child(string pathString)
        {
            string[] rel = DataNode.ParsePath(pathString, path.Length == 0);
            return new DatabaseReference(db, Join(path, rel));
        }

        /// <summary>A child with a new unique key that sorts after the keys pushed before it.</summary>
        public DatabaseReference Push()
        {
            return new DatabaseReference(db, Join(path, new[] { db.Store.NextPushKey() }));
        }

        public Task SetValueAsync(object value)
        {
            if (Offline)
                return new TaskCompletionSource().Task;
            db.Store.Write(path, new[] { new KeyValuePair<string[], object>(new string[0], DataNode.Normalize(value)) });
            return Task.CompletedTask;
        }

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            if (Offline)
                return new TaskCompletionSource().Task;
            object value = string.IsNullOrEmpty(jsonValue) ? null : DataNode.FromJson(JToken.Parse(jsonValue));
            db.Store.Write(path, new[] { new KeyValuePair<string[], object>(new string[0], value) });
            return Task.CompletedTask;
        }

        /// <summary>Each key is a path below this location; the value there is replaced as a whole.</summary>
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            if (Offline)
                return new TaskCompletionSource().Task;
            var writes = new List<KeyValuePair<string[], object>>();
            foreach (var pair in update)
                writes.Add(new KeyValuePair<string[], object>(DataNode.ParsePath(pair.Key, false), DataNode.Normalize(pair.Value)));
            db.Store.Write(path, writes);
            return Task.CompletedTask;
        }

        public Task RemoveValueAsync()
        {
            return SetValueAsync(null);
        }

        internal static string[] Join(string[] a, string[] b)
        {
            var all = new string[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
