/*
 * Wraps the Facebook Unity SDK: it initializes and activates the SDK, and SignInCoroutine walks
 * sign-in through SDK init, login, an available token and Firebase sign-in before linking the
 * Facebook token to the Firebase account. After a successful link it fetches the friend list,
 * adding Facebook friends who already have Firebase ids to the player's database friends. It also
 * fetches the /me profile and saves it as the user's database record. Callers read Instance,
 * IsSigningIn, User, FriendsCount and FriendsUpdated, and listen for the two dispatched events.
 * The share methods open a link dialog and report success to analytics.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Action = System.Action;
using UnityHelpers;

public class FacebookManager : MonoBehaviour
{
    /// <summary>
    /// Dispatched as soon as the SDK reports a logged-in user, before the token is confirmed and
    /// before Firebase linking starts.
    /// </summary>
    public const string SIGNED_IN_EVENT = "facebookManager.facebooksignedin";
    public struct Events
    {
        /// <summary>
        /// Dispatched with the link's success flag after LinkToFirebase answers, once IsSigningIn
        /// is cleared and the caller's callback has run.
        /// </summary>
        public const string LINKING_TO_FIREBASE_FINISHED = "FacebookManager_firebaseLinking";
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before the component wakes and after it
    /// is destroyed. The most recently awakened instance wins.
    /// </summary>
    public static FacebookManager Instance { get; private set; }

    /// <summary>
    /// Read live from the SDK on each access rather than cached. It is null until a login
    /// completes, which SignInCoroutine waits on.
    /// </summary>
    public AccessToken Token
    {
        get
        {
            return AccessToken.CurrentAccessToken;
        }
    }
    /// <summary>
    /// Filled only by UsernameCallback from the /me response; until then it holds the struct's
    /// default values.
    /// </summary>
    public UserData User
    {
        get;
        private set;
    }
    /// <summary>
    /// True from the start of SignInCoroutine until the Firebase link answers, or until a failed
    /// init or login resets it.
    /// </summary>
    public bool IsSigningIn
    {
        get;
        private set;
    }
    /// <summary>
    /// Set only by the delayed recount in FriendsCallback; nothing in this class resets it to
    /// false.
    /// </summary>
    public bool FriendsUpdated { get; private set; }
    public int FriendsCount { get; private set; }

    private string _shareUrl = "https://m.facebook.com/appcenter/major_gun";

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// On resume (pauseStatus false) the app activation is logged. When the SDK is not yet
    /// initialized, ActivateApp is deferred to the init callback so it never runs before init.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(() =>
                {
                    FB.ActivateApp();
                });
            }
        }
    }

    /// <summary>
    /// First-time init goes through InitCallback, which also requests the username; an
    /// already-initialized SDK is only activated.
    /// </summary>
    public void Initialize()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(InitCallback);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Returns immediately; onSignedIn runs when the Firebase link answers, whether it succeeded or
    /// not.
    /// </summary>
    public void SignIn(Action onSignedIn = null)
    {
        if (onSignedIn != null)
        {
            StartCoroutine(SignInCoroutine(onSignedIn));
        }
        else
        {
            StartCoroutine(SignInCoroutine());
        }
    }

    /// <summary>
    /// Requests the logged-in user's friends edge and hands the result to FriendsCallback; when
    /// logged out it does nothing.
    /// </summary>
    public void GetFriends()
    {
        if (FB.IsLoggedIn)
        {
            FB.API(AccessToken.CurrentAccessToken.UserId + "/friends", HttpMethod.GET, FriendsCallback);
        }
    }

    public void GetUsername()
    {
        if (FB.IsLoggedIn)
        {
            FB.API("/me", HttpMethod.GET, UsernameCallback);
        }
    }
    
    /// <summary>
    /// A null callback is replaced by a no-op so the SDK always receives a delegate. When logged
    /// out no invite is sent and the callback is never called.
    /// </summary>
    public void InviteFriend(FacebookDelegate<IAppInviteResult> callback)
    {
        if (callback == null)
        {
            callback = (result) => { };
        }
        if (FB.IsLoggedIn)
        {
            FB.Mobile.AppInvite(new Uri("https://fb.me/YOUR_APP_LINK_ID"), new Uri("https://cdn.example/facebook/shareMain.png"), callback);
        }
    }

    /// <summary>
    /// When logged out, the platform social sign-in runs first. On success, SignIn is started and
    /// InternalShare is called at once, so the share does not wait for the sign-in coroutine. On
    /// failure a popup asks the user to sign in.
    /// </summary>
    public void Share(Action onShareSuccess)
    {
        if (!FB.IsLoggedIn)
        {
            SocialManager.SignIn(null, (signed) =>
            {
                if (signed)
                {
                    SignIn();
                    InternalShare(onShareSuccess);
                }
                else
                {
                    PopupLoader.Instance.GetPopup<ConfirmMonit>((confirmMonit) => 
                    {
                        // Both header and description are formatted with the platform's social
                        // service name: one name on Android, the other on every other platform.
                        confirmMonit.Show(string.Format(Localization.Get("youNeedToSignInToSocialHeader"), Application.platform == RuntimePlatform.Android ? "Google Play Games" : "Game Center")
                                    , string.Format(Localization.Get("youNeedToSignInToSocialDesc")
                                    , Application.platform == RuntimePlatform.Android ? "Google Play Games" : "Game Center"), true);
                    });
                }
            });
        }
        else
        {
            InternalShare(onShareSuccess);
        }
    }

    /// <summary>
    /// A result counts as success only when it is neither cancelled nor carries an error. Success
    /// dispatches an analytics event with the reward amount and then the callback; the reward
    /// itself is granted by the caller.
    /// </summary>
    private void InternalShare(Action onShareSuccess)
    {
        FB.ShareLink(new Uri(_shareUrl), string.Empty, string.Empty, new Uri("https://cdn.example/facebook/shareMain.png"), (result) =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                DDebug.Log("Facebook share canceled: " + result.RawResult + "error: " + result.Error, LogTags.facebook);
            }
            else
            {
                Evt<string, int>.Dispatch("GameAnalytics.FacebookShare", "facebookShare", UserPreferences.FacebookShareEaglesAmount);
                if (onShareSuccess != null)
                {
                    onShareSuccess();
                }
            }
        });
    }


    /// <summary>
    /// Unlike Share, no login check is made. The localized content template is formatted with
    /// place, type and score as arguments in that order, and success reports a social-activity
    /// analytics event.
    /// </summary>
    public void ShareScore(Action onShareSuccess, string place, string type, string score)
    {
        FB.ShareLink(new Uri(_shareUrl), Localization.Get("pvpFacebookShareTitle"), string.Format(Localization.Get("pvpFacebookShareContent"), place, type, score),
        new Uri("https://cdn.example/facebook/shareTarget.png"), (result) =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                DDebug.Log("Facebook share canceled: " + result.RawResult + "error: " + result.Error, LogTags.facebook);
            }
            else
            {
                Evt<string, string>.Dispatch("GameAnalytics.SocialActivity", "PVP_SHARE_RESULT", "FACEBOOK");
                if (onShareSuccess != null)
                {
                    onShareSuccess();
                }
            }
        });
    }

    /// <summary>
    /// On success the /me JSON is parsed into User and saved under the Firebase user id with the
    /// profile name and the analytics user id. A parse or save exception is only logged. Any error
    /// or cancellation logs the user out of Facebook.
    /// </summary>
    private void UsernameCallback(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
        {
            try
            {
                DDebug.Log("Current facebook user is: " + result.RawResult, LogTags.facebook);
                User = JsonUtility.FromJson<UserData>(result.RawResult);
                FirebaseManager.Instance.Db.SaveUser(FirebaseManager.Instance.UserId, new FirebaseDbNodes.User(User.name, DeltaDNA.DDNA.Instance.UserID, string.Empty, string.Empty, string.Empty, string.Empty));
            }
            catch (Exception)
            {
                DDebug.Log("Couldn't deserialize: " + result.RawResult, LogTags.facebook);
            }
        }
        else
        {
            FB.LogOut();
        }
    }

    /// <summary>
    /// An error or cancellation logs the user out. Otherwise the current database friend list is
    /// read first and used as the baseline for deciding which Facebook friends are new.
    /// </summary>
    private void FriendsCallback(IGraphResult result)
    {
        if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
        {
            DDebug.Log("Getting friends failed: " + result.Error, LogTags.defaultTag);
            FB.LogOut();
        }
        else
        {
            FirebaseManager.Instance.Db.GetFriendsList(FirebaseManager.Instance.UserId, (friendsList) =>
            {
                // The Facebook list is parsed inside the database callback, so parsing happens
                // only after the existing friend list has arrived.
                Friends fbFriends = JsonUtility.FromJson<Friends>(result.RawResult);

                DDebug.Log("Raw json facebook friends: " + result.RawResult, LogTags.facebook);
                //All friends from facebook
                foreach (var item in fbFriends.data)
                {
                    // Each Facebook id is resolved to a Firebase id asynchronously; friends with
                    // no Firebase id are skipped.
                    FirebaseManager.Instance.Db.GetFacebookUser(item.id, (friendFirebaseId) =>
                    {
                        //Check if there is already friend with this id.
                        if (!string.IsNullOrEmpty(friendFirebaseId))
                        {
                            //if users exist.
                            //Check if friend is already added
                            if (friendsList != null)
                            {
                                // A null friend list means the player has no database friends yet,
                                // so every resolved friend is added in the else branch.
                                if (!friendsList.friendsIds.Contains(friendFirebaseId))
                                {
                                    FirebaseManager.Instance.Db.AddFriend(FirebaseManager.Instance.UserId, friendFirebaseId);
                                }
                            }
                            else
                            {
                                FirebaseManager.Instance.Db.AddFriend(FirebaseManager.Instance.UserId, friendFirebaseId);
                            }
                        }
                    });
                }

                //Command 1s for data to be loaded over the server. 
                Delayed.Call(1, () =>
                {
                    // The recount runs one second after the lookups were started, whether or not
                    // they have finished. A null list counts as 0, and a list holding three ids
                    // gives FriendsCount 3.
                    FirebaseManager.Instance.Db.GetFriendsList(FirebaseManager.Instance.UserId, (afterAddFreindsList) =>
                    {
                        FriendsCount = afterAddFreindsList != null ? afterAddFreindsList.friendsIds.Count : 0;
                        FriendsUpdated = true;
                    });
                });
                
            });
        }
    }

    /// <summary>
    /// On success it activates the app and requests the username. On failure it stops every
    /// coroutine, including a pending SignInCoroutine that would otherwise wait forever on
    /// FB.IsInitialized.
    /// </summary>
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            GetUsername();
        }
        else
        {
            StopAllCoroutines();
            IsSigningIn = false;
            DDebug.Log("Failed to Initialize the Facebook SDK", LogTags.facebook);
        }
    }

    /// <summary>
    /// A successful login only logs the user id and granted permissions, because SignInCoroutine
    /// notices the login through its own wait. A failed login stops the coroutine, which would
    /// otherwise wait on FB.IsLoggedIn forever.
    /// </summary>
    private void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            DDebug.Log(Token.UserId, LogTags.facebook);

            foreach (string perm in Token.Permissions)
            {
                DDebug.Log(perm, LogTags.facebook);
            }
        }
        else
        {
            StopAllCoroutines();
            IsSigningIn = false;
            DDebug.Log("User cancelled login", LogTags.facebook);
        }
    }

    private IEnumerator SignInCoroutine(Action onSignedIn = null)
    {
        IsSigningIn = true;

        if (!FB.IsInitialized)
        {
            DDebug.Log("Facebook initialiing", LogTags.facebook);
            Initialize();
        }

        // Waits whether init was triggered here or elsewhere; a failed init ends the coroutine
        // through InitCallback.
        yield return new WaitUntil(() => FB.IsInitialized);

        DDebug.Log("Facebook initialized", LogTags.facebook);

        if (!FB.IsLoggedIn)
        {
            DDebug.Log("Facebook log in", LogTags.facebook);
            // user_friends is the permission the /friends request in GetFriends relies on.
            System.Collections.Generic.List<string> permissions = new System.Collections.Generic.List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(permissions, AuthCallback);
        }

        // Passes at once when a session already existed, so an existing login skips the dialog.
        yield return new WaitUntil(() => FB.IsLoggedIn);

        DDebug.Log("Facebook logged in", LogTags.facebook);
        Evt.Dispatch(SIGNED_IN_EVENT);
        yield return new WaitUntil(() => Token != null);

        DDebug.Log("Token aquired", LogTags.facebook);
        // Has no timeout: the coroutine waits until Firebase reports a signed-in user or until
        // StopAllCoroutines runs.
        yield return new WaitUntil(() => FirebaseManager.Instance.IsSignedIn);

        DDebug.Log("Signed in to firebase", LogTags.facebook);
        DDebug.Log("TokenString = <hidden>", LogTags.facebook);
        DDebug.Log("Token.UserId = " + Token.UserId, LogTags.facebook);
        // Success triggers the friend sync and the profile save. Both outcomes clear IsSigningIn,
        // call onSignedIn and dispatch the linking event, in that order.
        FirebaseManager.Instance.LinkToFirebase(Token.TokenString, Token.UserId, (success) =>
        {
            if (success)
            {
                GetFriends();
                GetUsername();
            }
            IsSigningIn = false;
            if (onSignedIn != null)
            {
                onSignedIn();
            }
            Evt<bool>.Dispatch(Events.LINKING_TO_FIREBASE_FINISHED, success);
        });
    }

    /// <summary>
    /// JsonUtility matches these fields to the /me response keys by name; keys absent from the
    /// response leave the field at its default.
    /// </summary>
    [System.Serializable]
    public struct UserData
    {
        public string id;
        public string email;
        public string first_name;
        public string gender;
        public string last_name;
        public string link;
        public string locale;
        public string name;
        public int timezone;
        public string updated_time;
        public bool verified;
    }

    /// <summary>
    /// Shaped after the /friends JSON; only data is read here.
    /// </summary>
    [System.Serializable]
    public struct Friends
    {
        public System.Collections.Generic.List<Friend> data;
        public Paging paging;
        public Summary summary;

        [System.Serializable]
        public struct Friend
        {
            public string name;
            public string id;
        }

        [System.Serializable]
        public struct Paging
        {
            [System.Serializable]
            public struct Cursors
            {
                public string before;
                public string after;
            }
        }

        public struct Summary
        {
            public int total_count;
        }
    }
}
