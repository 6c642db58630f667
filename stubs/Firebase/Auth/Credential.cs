// Stand-in for the Firebase SDK (Firebase.Auth): credentials from identity providers (Facebook, Play Games) and the auth error codes.
namespace Firebase.Auth
{
    public class Credential
    {
        private readonly string identity;

        internal Credential(string provider, string identity)
        {
            Provider = provider;
            this.identity = identity;
        }

        public string Provider { get; private set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(identity);
        }

        internal string OwnerKey
        {
            get { return Provider + ":" + identity; }
        }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential("facebook.com", accessToken);
        }
    }

    /// <summary>The service exchanges the Play Games server auth code for the player's id: the Play Games stand-in's
    /// code carries it after "4/", so a code of another form makes no valid credential.</summary>
    public static class PlayGamesAuthProvider
    {
        public static Credential GetCredential(string serverAuthCode)
        {
            bool known = serverAuthCode != null && serverAuthCode.StartsWith("4/");
            return new Credential("playgames.google.com", known ? serverAuthCode.Substring(2) : null);
        }
    }

    public enum AuthError
    {
        None = 0,
        Unimplemented = -1,
        Failure = 1,
        InvalidCustomToken,
        CustomTokenMismatch,
        InvalidCredential,
        UserDisabled,
        AccountExistsWithDifferentCredentials,
        OperationNotAllowed,
        EmailAlreadyInUse,
        RequiresRecentLogin,
        CredentialAlreadyInUse,
        InvalidEmail,
        WrongPassword,
        TooManyRequests,
        UserNotFound,
        ProviderAlreadyLinked,
        NoSuchProvider
    }
}
