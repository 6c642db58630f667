// Stand-in for the Firebase SDK (Firebase.Database): the database object, one in-memory tree per database URL.
using System.Collections.Generic;

namespace Firebase.Database
{
    /// <summary>
    /// Each database is a tree kept in memory for the run (no network, nothing saved to disk).
    /// Everything written is stored and read back as the service would return it.
    /// </summary>
    public sealed class FirebaseDatabase
    {
        private const string DefaultUrl = "https://local-database.invalid";
        private static readonly Dictionary<string, FirebaseDatabase> instances = new Dictionary<string, FirebaseDatabase>();

        private FirebaseDatabase(FirebaseApp app, string url)
        {
            App = app;
            Url = url.TrimEnd('/');
            Store = new MemoryStore(this);
        }

        public static FirebaseDatabase DefaultInstance
        {
            get { return GetInstance(FirebaseApp.DefaultInstance); }
        }

        public static FirebaseDatabase GetInstance(FirebaseApp app)
        {
            return GetInstance(app, DefaultUrl);
        }

        public static FirebaseDatabase GetInstance(string url)
        {
            return GetInstance(FirebaseApp.DefaultInstance, url);
        }

        public static FirebaseDatabase GetInstance(FirebaseApp app, string url)
        {
            lock (instances)
            {
                string key = app.Name + "|" + url.TrimEnd('/');
                FirebaseDatabase db;
                if (!instances.TryGetValue(key, out db))
                {
                    db = new FirebaseDatabase(app, url);
                    instances[key] = db;
                }
                return db;
            }
        }

        public FirebaseApp App { get; private set; }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(this, new string[0]); }
        }

        public DatabaseReference GetReference(string path)
        {
            return RootReference.Child(path);
        }

        internal string Url { get; private set; }

        internal MemoryStore Store { get; private set; }
    }
}
