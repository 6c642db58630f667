// Stand-in for the Firebase SDK (Firebase.Auth): the signed-in user, its profile and linked providers.
using System;
using System.Collections.Generic;

namespace Firebase.Auth
{
    // Inside the namespace so that it wins over the game's own global class Task.
    using System.Threading.Tasks;

    public sealed class FirebaseUser
    {
        private readonly FirebaseAuth auth;
        private readonly List<string> providers = new List<string>();

        internal FirebaseUser(FirebaseAuth auth, string uid, bool anonymous)
        {
            this.auth = auth;
            UserId = uid;
            IsAnonymous = anonymous;
            DisplayName = string.Empty;
        }

        public string UserId { get; private set; }
        /// <summary>Empty: no provider profile is fetched here.</summary>
        public string DisplayName { get; private set; }
        public bool IsAnonymous { get; private set; }

        /// <summary>Adds the credential's provider to this user; fails if that provider is already linked
        /// or the credential belongs to another user, as the service does.</summary>
        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential)
        {
            return auth.Link(this, credential);
        }

        internal bool HasProvider(string provider)
        {
            return providers.Contains(provider);
        }

        internal void AddProvider(string provider)
        {
            providers.Add(provider);
            IsAnonymous = false;
        }
    }
}
