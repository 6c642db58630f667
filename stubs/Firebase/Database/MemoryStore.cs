// Stand-in for the Firebase SDK (Firebase.Database): the in-memory tree of one database, its writes and its listeners;
// kept in a file under FIREBASE_DATA_DIR when that names a folder, so that the cloud outlives a run of the host.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    internal sealed class MemoryStore
    {
        private sealed class Listener
        {
            internal Query query;
            internal string specKey;
            internal EventHandler<ValueChangedEventArgs> onValue;
            internal EventHandler<ChildChangedEventArgs> onChild;
            internal string lastJson;
            internal List<string> lastKeys = new List<string>();
            internal bool removed;
        }

        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";

        private readonly FirebaseDatabase db;
        private readonly object sync = new object();
        private readonly List<Listener> listeners = new List<Listener>();
        private readonly Queue<Action> pending = new Queue<Action>();
        private object root;
        private long pushCount;
        private bool delivering;

        private readonly string file;

        internal MemoryStore(FirebaseDatabase db)
        {
            this.db = db;
            string dir = Environment.GetEnvironmentVariable("FIREBASE_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
                return;
            Directory.CreateDirectory(dir);
            file = Path.Combine(dir, Uri.EscapeDataString(db.Url) + ".json");
            if (File.Exists(file))
                root = DataNode.FromJson(JToken.Parse(File.ReadAllText(file)));
        }

        internal DataSnapshot Read(Query query)
        {
            lock (sync)
            {
                return Evaluate(query);
            }
        }

        /// <summary>Applies every (relative path, normalised value) below basePath, then tells the listeners once.</summary>
        internal void Write(string[] basePath, IList<KeyValuePair<string[], object>> writes)
        {
            lock (sync)
            {
                for (int i = 0; i < writes.Count; i++)
                    for (int j = 0; j < writes.Count; j++)
                        if (i != j && IsPrefix(writes[i].Key, writes[j].Key))
                            throw new DatabaseException("Path '" + string.Join("/", writes[j].Key) + "' is an ancestor or equal of '"
                                + string.Join("/", writes[i].Key) + "' in the same update");
                var changed = new List<string[]>();
                foreach (var write in writes)
                {
                    string[] full = DatabaseReference.Join(basePath, write.Key);
                    if (full.Length > 0 && full[0] == ".info")
                        throw new DatabaseException("Cannot write to the .info location");
                    root = DataNode.Set(root, full, 0, DataNode.Copy(write.Value));
                    changed.Add(full);
                }
                if (file != null)
                    File.WriteAllText(file, JsonConvert.SerializeObject(root));
                foreach (var listener in listeners)
                {
                    foreach (var path in changed)
                    {
                        if (IsPrefix(listener.query.path, path) || IsPrefix(path, listener.query.path))
                        {
                            QueueIfChanged(listener, false);
                            break;
                        }
                    }
                }
            }
            Deliver();
        }

        internal void AddListener(Query query, EventHandler<ValueChangedEventArgs> onValue, EventHandler<ChildChangedEventArgs> onChild)
        {
            if (onValue == null && onChild == null)
                return;
            lock (sync)
            {
                var listener = new Listener { query = query, specKey = query.SpecKey, onValue = onValue, onChild = onChild };
                listeners.Add(listener);
                QueueIfChanged(listener, true);
            }
            Deliver();
        }

        internal void RemoveListener(Query query, EventHandler<ValueChangedEventArgs> onValue, EventHandler<ChildChangedEventArgs> onChild)
        {
            lock (sync)
            {
                string spec = query.SpecKey;
                for (int i = listeners.Count - 1; i >= 0; i--)
                {
                    var l = listeners[i];
                    bool same = onValue != null ? Equals(l.onValue, onValue) : Equals(l.onChild, onChild);
                    if (l.specKey == spec && same && (onValue != null || onChild != null))
                    {
                        l.removed = true;
                        listeners.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>20 characters, like the service's push ids, ordered by creation.</summary>
        internal string NextPushKey()
        {
            long n;
            lock (sync)
            {
                // Push keys come only from this counter, which starts at zero for each new store
                // and is not kept in the saved file. The service's push ids instead join the
                // current time with random characters. For example, the first push gives n = 1:
                // the last character is PushChars[1], '0', and every earlier one is PushChars[0],
                // '-', so the key is nineteen '-' followed by '0'.
                n = ++pushCount;
            }
            var chars = new char[20];
            for (int i = 19; i >= 0; i--)
            {
                chars[i] = PushChars[(int)(n % 64)];
                n /= 64;
            }
            return new string(chars);
        }

        private DataSnapshot Evaluate(Query query)
        {
            object node = DataNode.Get(root, query.path, 0);
            var reference = new DatabaseReference(db, query.path);
            var dict = node as Dictionary<string, object>;
            if (dict == null || query.qp.IsDefault)
                return new DataSnapshot(reference, DataNode.Copy(node), null);
            List<string> keys = query.qp.Apply(dict);
            var picked = new Dictionary<string, object>(keys.Count);
            foreach (var key in keys)
                picked[key] = DataNode.Copy(dict[key]);
            return new DataSnapshot(reference, picked.Count == 0 ? null : picked, keys);
        }

        private void QueueIfChanged(Listener listener, bool initial)
        {
            DataSnapshot snapshot = Evaluate(listener.query);
            if (listener.onValue != null)
            {
                string json = snapshot.GetRawJsonValue() ?? "null";
                if (!initial && json == listener.lastJson)
                    return;
                listener.lastJson = json;
                pending.Enqueue(() =>
                {
                    if (!listener.removed)
                        listener.onValue(listener.query, new ValueChangedEventArgs(snapshot));
                });
                return;
            }
            string previous = null;
            var keys = new List<string>();
            foreach (var child in snapshot.Children)
            {
                keys.Add(child.Key);
                if (!listener.lastKeys.Contains(child.Key))
                {
                    var added = child;
                    var prev = previous;
                    pending.Enqueue(() =>
                    {
                        if (!listener.removed)
                            listener.onChild(listener.query, new ChildChangedEventArgs(added, prev));
                    });
                }
                previous = child.Key;
            }
            listener.lastKeys = keys;
        }

        /// <summary>Runs queued events in order; an event raised from a handler waits until that handler returns.</summary>
        private void Deliver()
        {
            lock (sync)
            {
                if (delivering)
                    return;
                delivering = true;
            }
            try
            {
                while (true)
                {
                    Action next;
                    lock (sync)
                    {
                        if (pending.Count == 0)
                            return;
                        next = pending.Dequeue();
                    }
                    try
                    {
                        next();
                    }
                    catch (Exception e)
                    {
                        // The service raises listeners from its own dispatcher: a throwing handler
                        // is logged there and does not reach the code that wrote.
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
            finally
            {
                lock (sync)
                {
                    delivering = false;
                }
            }
        }

        private static bool IsPrefix(string[] prefix, string[] path)
        {
            if (prefix.Length > path.Length)
                return false;
            for (int i = 0; i < prefix.Length; i++)
                if (prefix[i] != path[i])
                    return false;
            return true;
        }
    }
}
