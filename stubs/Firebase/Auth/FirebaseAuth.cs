// Stand-in for the Firebase SDK (Firebase.Auth): sign-in (anonymous, credential) with local user ids; the signed-in user is kept in the install's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Firebase.Auth
{
    // Inside the namespace so that it wins over the game's own global class Task.
    using System.Threading.Tasks;

    /// <summary>
    /// There is no server: users live in this object for the run. An anonymous sign-in makes a new
    /// user with a random id (or returns the anonymous user already signed in); a provider credential
    /// signs in the user it was linked to, or the one whose id is computed from it. As the SDK keeps
    /// its session, the signed-in user is saved in the data folder (the install) and found there on
    /// the next start. Tasks come back already completed.
    /// </summary>
    public sealed class FirebaseAuth
    {
        private static readonly Dictionary<FirebaseApp, FirebaseAuth> instances = new Dictionary<FirebaseApp, FirebaseAuth>();

        private readonly Dictionary<string, FirebaseUser> users = new Dictionary<string, FirebaseUser>();
        // "provider:identity" -> uid of the user the credential belongs to.
        private readonly Dictionary<string, string> credentialOwners = new Dictionary<string, string>();
        private FirebaseUser currentUser;
        // The data folder whose saved session currentUser is.
        private string sessionDir;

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
            get { RestoreSession(); return currentUser; }
        }

        /// <summary>Raised when the signed-in user changes (sign-in of another user, sign-out).</summary>
        public event EventHandler StateChanged;

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            if (CurrentUser != null && currentUser.IsAnonymous)
                return Task.FromResult(currentUser);
            var user = NewUser(MakeUid("anonymous:" + Guid.NewGuid()), true);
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
            if (CurrentUser == null)
                return;
            currentUser = null;
            File.Delete(SessionFile);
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
            bool changed = CurrentUser != user;
            currentUser = user;
            File.WriteAllText(SessionFile, user.UserId + (user.IsAnonymous ? " anonymous" : " linked"));
            if (changed)
                RaiseStateChanged();
            return Task.FromResult(user);
        }

        private string SessionFile
        {
            get { return Path.Combine(sessionDir, "firebase-auth-session"); }
        }

        /// <summary>On the first call in a data folder: the user signed in there when it last ran, if any.</summary>
        private void RestoreSession()
        {
            string dir = Application.persistentDataPath;
            if (dir == sessionDir)
                return;
            sessionDir = dir;
            currentUser = null;
            if (!File.Exists(SessionFile))
                return;
            string[] saved = File.ReadAllText(SessionFile).Split(' ');
            if (!users.TryGetValue(saved[0], out currentUser))
                currentUser = NewUser(saved[0], saved[1] == "anonymous");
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

        /// <summary>A 28-character id, like Firebase's, made from the seed.</summary>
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
