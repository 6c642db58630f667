// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): no network; Init succeeds, login signs in a local user, share and invite complete, Graph answers from the local user (no friends).
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        /// <summary>The local user that login signs in.</summary>
        internal const string LocalUserId = "local-facebook-user";
        internal const string LocalUserName = "Local Player";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// onInitComplete runs at once, before Init returns, and onHideUnity and authResponse are
        /// ignored; the SDK finishes initializing later and calls back then.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>Sends nothing here.</summary>
        public static void ActivateApp()
        {
            RequireInit();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            RequireInit();
            // Every requested permission is granted and no dialog is shown, so the login is never
            // cancelled or declined, where the SDK lets the user refuse.
            List<string> granted = permissions != null ? new List<string>(permissions) : new List<string>();
            AccessToken token = new AccessToken("local-token-" + LocalUserId, LocalUserId, granted);
            AccessToken.CurrentAccessToken = token;
            if (callback != null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["access_token"] = token.TokenString;
                data["user_id"] = token.UserId;
                data["permissions"] = string.Join(",", granted);
                callback(LocalResult.Success(data));
            }
        }

        public static void LogOut()
        {
            RequireInit();
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>The share completes (nothing is posted).</summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            RequireInit();
            if (callback != null)
            {
                callback(LocalResult.Success(new Dictionary<string, object>()));
            }
        }

        /// <summary>
        /// Graph requests answered from the local user: "me" (or the user's id) gives id and name;
        /// ".../friends" gives an empty list. Anything else, or no login, answers with an error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            RequireInit();
            LocalResult result = AnswerGraph(query, method);
            if (callback != null)
            {
                callback(result);
            }
        }

        private static LocalResult AnswerGraph(string query, HttpMethod method)
        {
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                return LocalResult.Failure("An active access token must be used to query information about the current user.");
            }
            string path = query ?? string.Empty;
            // Everything after '?' is dropped, so a fields list is ignored and "me?fields=..."
            // gives id and name only; formData is never read either, where the SDK sends both to
            // the Graph API.
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                path = path.Substring(0, q);
            }
            string[] parts = path.Trim('/').Split('/');
            bool isUser = parts.Length >= 1 && (parts[0] == "me" || parts[0] == token.UserId);
            if (method == HttpMethod.GET && isUser && parts.Length == 1)
            {
                Dictionary<string, object> me = new Dictionary<string, object>();
                me["id"] = token.UserId;
                me["name"] = LocalUserName;
                return LocalResult.Success(me);
            }
            if (method == HttpMethod.GET && isUser && parts.Length == 2 && parts[1] == "friends")
            {
                Dictionary<string, object> summary = new Dictionary<string, object>();
                summary["total_count"] = 0;
                Dictionary<string, object> friends = new Dictionary<string, object>();
                friends["data"] = new List<object>();
                friends["summary"] = summary;
                return LocalResult.Success(friends);
            }
            return LocalResult.Failure("Unsupported request: " + method + " " + query);
        }

        private static void RequireInit()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
            }
        }

        public static class Mobile
        {
            /// <summary>The invite completes (nobody is invited).</summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                RequireInit();
                if (callback != null)
                {
                    callback(LocalResult.Success(new Dictionary<string, object>()));
                }
            }
        }
    }
}
