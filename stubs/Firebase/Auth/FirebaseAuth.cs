// Stand-in for the Firebase SDK (Firebase.Auth): sign-in (anonymous, custom token, credential) with local user ids, kept in memory for the run.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Firebase.Auth
{
    // Inside the namespace so that it wins over the game's own global class Task.
    using System.Threading.Tasks;

    /// <summary>
    /// There is no server: users live in this object for the run. An anonymous sign-in makes a new
    /// local user with a generated id (or returns the anonymous user already signed in); a provider
    /// credential signs in the user it was linked to, or a new one. Tasks come back already completed.
    /// </summary>
    public sealed class FirebaseAuth
    {
        private static readonly Dictionary<FirebaseApp, FirebaseAuth> instances = new Dictionary<FirebaseApp, FirebaseAuth>();

        private readonly Dictionary<string, FirebaseUser> users = new Dictionary<string, FirebaseUser>();
        // "provider:identity" -> uid of the user the credential belongs to.
        private readonly Dictionary<string, string> credentialOwners = new Dictionary<string, string>();
        private int anonymousCount;
        private FirebaseUser currentUser;

        private FirebaseAuth(FirebaseApp app)
        {
            App = app;
        }

        public static FirebaseAuth DefaultInstance
        {
            get { return GetAuth(FirebaseApp.DefaultInstance); }
        }

        private static FirebaseAuth GetAuth(FirebaseApp app)
        {
            lock (instances)
            {
                FirebaseAuth auth;
                if (!instances.TryGetValue(app, out auth))
                {
                    auth = new FirebaseAuth(app);
                    instances[app] = auth;
                }
                return auth;
            }
        }

        public FirebaseApp App { get; private set; }

        public FirebaseUser CurrentUser
        {
            get { return currentUser; }
        }

        /// <summary>Raised when the signed-in user changes (sign-in of another user, sign-out).</summary>
        public event EventHandler StateChanged;

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            if (currentUser != null && currentUser.IsAnonymous)
                return Task.FromResult(currentUser);
            anonymousCount++;
            var user = NewUser(MakeUid("anonymous:" + anonymousCount), true);
            return SignedIn(user);
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential == null || !credential.IsValid())
                return Failed(AuthError.InvalidCredential, "The supplied auth credential is malformed.");
            string owner;
            FirebaseUser user;
            if (credentialOwners.TryGetValue(credential.OwnerKey, out owner))
            {
                user = users[owner];
            }
            else
            {
                user = NewUser(MakeUid(credential.OwnerKey), false);
                LinkProvider(user, credential);
            }
            return SignedIn(user);
        }

        public void SignOut()
        {
            if (currentUser == null)
                return;
            currentUser = null;
            RaiseStateChanged();
        }

        internal Task<FirebaseUser> Link(FirebaseUser user, Credential credential)
        {
            if (credential == null || !credential.IsValid())
                return Failed(AuthError.InvalidCredential, "The supplied auth credential is malformed.");
            if (user.HasProvider(credential.Provider))
                return Failed(AuthError.ProviderAlreadyLinked, "User has already been linked to the given provider.");
            string owner;
            if (credentialOwners.TryGetValue(credential.OwnerKey, out owner) && owner != user.UserId)
                return Failed(AuthError.CredentialAlreadyInUse, "This credential is already associated with a different user account.");
            LinkProvider(user, credential);
            return Task.FromResult(user);
        }

        private void LinkProvider(FirebaseUser user, Credential credential)
        {
            credentialOwners[credential.OwnerKey] = user.UserId;
            user.AddProvider(credential.Provider);
        }

        private FirebaseUser NewUser(string uid, bool anonymous)
        {
            var user = new FirebaseUser(this, uid, anonymous);
            users[uid] = user;
            return user;
        }

        private Task<FirebaseUser> SignedIn(FirebaseUser user)
        {
            bool changed = currentUser != user;
            currentUser = user;
            if (changed)
                RaiseStateChanged();
            return Task.FromResult(user);
        }

        private void RaiseStateChanged()
        {
            var handler = StateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private static Task<FirebaseUser> Failed(AuthError error, string message)
        {
            return Task.FromException<FirebaseUser>(new FirebaseException((int)error, message));
        }

        /// <summary>A 28-character id, like Firebase's, made from the seed so runs repeat.</summary>
        private static string MakeUid(string seed)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
            var sb = new StringBuilder(28);
            for (int i = 0; i < 28; i++)
                sb.Append(alphabet[hash[i] % alphabet.Length]);
            return sb.ToString();
        }
    }
}
