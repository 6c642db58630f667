/*
 * Wraps a Firebase Realtime Database tree holding profiles, users, social-id links, invitations,
 * per-period maps and social shooting-range leaderboards. Initialize resolves the child references
 * and primes DataCache, and reads queue their results through Loom.QueueOnMainThread before
 * touching the cache or calling back. Each player owns one leaderboard node per day and one per
 * week, keyed by period plus user id, and a saved score is fanned out into the player's own node
 * and every friend's node. Value listeners on the friends list and both current boards dispatch
 * rebuilt data through Evt, and a coroutine re-registers them when the server day rolls over. All
 * period keys come from DailyChallengeController's server time, so they depend on its sync.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Firebase.Database;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Plain class, not a MonoBehaviour, so every coroutine it needs is started through
/// CoroutineRunner.Instance.
/// </summary>
public class FirebaseDbHandler
{
    /// <summary>
    /// String keys passed to Evt dispatch; listeners subscribe with the same constants to receive
    /// the rebuilt friends list or leaderboard.
    /// </summary>
    public class Events
    {
        /// <summary>
        /// Dispatched with the rebuilt FriendsList after friends/&lt;own id&gt; changes.
        /// </summary>
        public const string friendsListChanged = "FirebaseDbHandler.FriendsListChanged";
        /// <summary>
        /// Dispatched with a rebuilt Leaderboard once any missing-score lookups finish; the weekly
        /// key below works the same way for the week board.
        /// </summary>
        public const string shootingRangeDailySocialLeaderboardChanged = "FirebaseDbHandler.shootingRangeDailySocialLeaderboardChanged";
        public const string shootingRangeWeeklySocialLeaderboardChanged = "FirebaseDbHandler.shootingRangeWeeklySocialLeaderboardChanged";
    }

    /// <summary>
    /// Format of daily keys in dailyShootingRanges and in daily board ids, with zero padding, so
    /// the fifth day of the third month renders as the four-digit year followed by "-03-05".
    /// </summary>
    public const string dateFormat = "yyyy-MM-dd";
    /// <summary>
    /// Receives validated friends lists, users and leaderboards; it is created anew by Initialize.
    /// </summary>
    public FirebaseDbDataCache DataCache{get; private set;}
    /// <summary>
    /// ObscuredPrefs key for the ids of invitations this device has written, stored as one
    /// separator-joined string.
    /// </summary>
    private const string activeInvitationsPrefsKey = "FirebaseDbHandler.ActiveInvitations";
    private readonly char[] activeInvitationsSeparator = new char[]{';'};

    /// <summary>
    /// Checked by most reads and writes; when it is false they log and report null instead of
    /// reaching the database.
    /// </summary>
    private bool HasAccessToDb => FirebaseManager.Instance.IsSignedIn;
    /// <summary>
    /// True once server time is synced; period keys built before then would come from an unsynced
    /// serverTime.
    /// </summary>
    private bool HasAccessToServerTime => DailyChallengeController.isSync;

    /// <summary>
    /// Each reference below is assigned in Initialize, so any other member that uses them needs
    /// Initialize to have run first or it dereferences null.
    /// </summary>
    private DatabaseReference rootNode;
    private DatabaseReference usersNode;
    private DatabaseReference profilesNode;
    private DatabaseReference invitesNode;
    private DatabaseReference facebookUsersNode;
    private DatabaseReference friendsNode;
    private DatabaseReference dailySocialLeaderboardNode;
    private DatabaseReference weeklySocialLeaderboardNode;
    private DatabaseReference dailyMaps;
    private DatabaseReference weeklyMaps;
    private DatabaseReference version;

    /// <summary>
    /// Guards against starting a second CacheRefresher loop if CacheData runs again.
    /// </summary>
    private Coroutine CacheRefresherCoroutine;

    #region API

    /// <summary>
    /// DataCache must exist before CacheData, whose reads validate into it. The listener coroutine
    /// is started without waiting and only attaches once sign-in and time sync are both true.
    /// </summary>
    public void Initialize()
    {
        DataCache = new FirebaseDbDataCache();

        rootNode = FirebaseDatabase.DefaultInstance.RootReference;
        usersNode = rootNode.Child("users");
        profilesNode = rootNode.Child("profiles");
        invitesNode = rootNode.Child("invites");
		facebookUsersNode = rootNode.Child("facebookUsers");
        friendsNode = rootNode.Child("friends");
        dailySocialLeaderboardNode = rootNode.Child("leaderboardSocialDaily");
        weeklySocialLeaderboardNode = rootNode.Child("leaderboardSocialWeekly");
        dailyMaps = rootNode.Child("dailyShootingRanges");
        weeklyMaps = rootNode.Child("weeklyShootingRanges");
        version = rootNode.Child("androidVersion");

        CoroutineRunner.Instance.StartCoroutine(RegisterFirebaseDbCallbackEvents());
        CacheData();
    }

    /// <summary>
    /// Yields until signed in and synced, then drops any previous listeners before attaching new
    /// ones, so calling it again, as CacheRefresher does at each new day, moves the subscriptions
    /// to the current day's and week's nodes instead of stacking duplicates. The ids used are kept
    /// in fields so the matching detach targets the same child nodes.
    /// </summary>
    public IEnumerator RegisterFirebaseDbCallbackEvents()
    {
        yield return new WaitUntil(() => HasAccessToDb == true && HasAccessToServerTime == true);

        // Uses the ids from the previous registration; on the first run they are null and nothing
        // is detached.
        UnregisterFirebaseDbCallbackEvents();

        registeredUserId = FirebaseManager.Instance.UserId;
        friendsNode.Child(registeredUserId).ValueChanged += OnFriendsListChanged;

        // For example "<server day>_<user id>", the player's own daily board.
        registeredDailyLeaderboard = MakeDailyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId);
        dailySocialLeaderboardNode.Child(registeredDailyLeaderboard).ValueChanged += OnShootingRangeDailySocialLeaderboardChanged;

        registeredWeeklyLeaderboard = MakeWeeklyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId);
        weeklySocialLeaderboardNode.Child(registeredWeeklyLeaderboard).ValueChanged += OnShootingRangeWeeklySocialLeaderboardChanged;
    }

    /// <summary>
    /// Detaches the handlers from the nodes recorded at the last registration; each guard skips a
    /// node whose id was never set.
    /// </summary>
    public void UnregisterFirebaseDbCallbackEvents()
    {
        if(!string.IsNullOrEmpty(registeredUserId))
        {
            friendsNode.Child(registeredUserId).ValueChanged -= OnFriendsListChanged;
        }

        if(!string.IsNullOrEmpty(registeredDailyLeaderboard))
        {
            dailySocialLeaderboardNode.Child(registeredDailyLeaderboard).ValueChanged -= OnShootingRangeDailySocialLeaderboardChanged;
        }

        if(!string.IsNullOrEmpty(registeredDailyLeaderboard))
        {
            weeklySocialLeaderboardNode.Child(registeredWeeklyLeaderboard).ValueChanged -= OnShootingRangeWeeklySocialLeaderboardChanged;
        }
    }

	/// <summary>
	/// Set only by RegisterFirebaseDbCallbackEvents and read back when unregistering.
	/// </summary>
	string registeredUserId;
    string registeredDailyLeaderboard;
    string registeredWeeklyLeaderboard;

    /// <summary>
    /// Reads profiles/&lt;userID&gt;/dataimage and flattens its direct children into a key-to-value
    /// dictionary. An empty id, a failed task, a null result or a missing node all give null. The
    /// callback runs synchronously only for the empty-id case; otherwise it runs inside the queued
    /// action.
    /// </summary>
    public void GetProfile(string userID, Action<Dictionary<string, object>> onProfileReceived)
    {
        if(string.IsNullOrEmpty(userID))
        {
            Debug.LogError("Loading user profile - no user ID");
            onProfileReceived(null);
            return;
        }
        // Filled inside the continuation; each child becomes one entry, read with GetValue(false)
        // so plain values come back without priority data.
        var dataImage = new Dictionary<string, object>();

		// The GetValueAsync continuation may run off the main thread, so all work on dataImage and
		// the callback is queued through Loom.QueueOnMainThread.
		profilesNode.Child(userID).Child("dataimage").GetValueAsync().ContinueWith((task) =>
		{
            Loom.QueueOnMainThread(() => {
                if (task.Status == TaskStatus.RanToCompletion && task.Result != null && task.Result.Exists)
                {
                    foreach(var child in task.Result.Children)
                        dataImage.Add(child.Key, child.GetValue(false));

                    onProfileReceived(dataImage);
                } else
                {
                    // At most one of these logs applies; a cancelled task logs none of them but
                    // still reports null.
                    if(task.IsFaulted) Debug.LogError("Loading profile task faulted");
                    if(task.Status == TaskStatus.RanToCompletion && task.Result == null) Debug.LogError("Loading profile task returned null result");
                    if(task.Status == TaskStatus.RanToCompletion && task.Result != null && !task.Result.Exists) Debug.LogError("Loading profile task doesnt exist");
                    onProfileReceived(null);
                }
            });
		});

    }

	/// <summary>
	/// Same flow as GetProfile for the metadata child of profiles/&lt;userID&gt;, with an empty id
	/// reported as null without any log.
	/// </summary>
	public void GetProfileMetadata(string userID, Action<Dictionary<string, object>> callbackProfileMetadata)
	{
		if(string.IsNullOrEmpty(userID))
		{
			callbackProfileMetadata(null);
			return;
		}
		var dataMeta = new Dictionary<string, object>();

		profilesNode.Child(userID).Child("metadata").GetValueAsync().ContinueWith((task) =>
			{
                Loom.QueueOnMainThread(() => {
                    if (task.Status == TaskStatus.RanToCompletion && task.Result != null && task.Result.Exists)
                    {
                        foreach(var child in task.Result.Children)
                            dataMeta.Add(child.Key, child.GetValue(false));

                        callbackProfileMetadata(dataMeta);
                    } else
                    {
                        if(task.IsFaulted) Debug.LogError("Loading profile task faulted");
                        if(task.Status == TaskStatus.RanToCompletion && task.Result == null) Debug.LogError("Loading profile task returned null result");
                        if(task.Status == TaskStatus.RanToCompletion && task.Result != null && !task.Result.Exists) Debug.LogError("Loading profile task doesnt exist");
                        callbackProfileMetadata(null);
                    }
                });
		    });
	}

    /// <summary>
    /// Fetches users/&lt;id&gt;, parses its JSON into a User and stores it in DataCache.users
    /// before calling back. A null callback is allowed. No access, a missing node or JSON that
    /// throws while parsing all give null.
    /// </summary>
    public void GetUser(string id, Action<FirebaseDbNodes.User> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
            return;
        }
        usersNode.Child(id).GetValueAsync().ContinueWith((task) =>
        {
            Loom.QueueOnMainThread(() => {
                if(task.Status == TaskStatus.RanToCompletion && task.Result != null && task.Result.Exists)
                {
                    try
                    {
                        DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                        // JsonUtility fills only the User's serializable fields that appear in the
                        // JSON; extra keys are ignored.
                        var user = JsonUtility.FromJson<FirebaseDbNodes.User>(task.Result.GetRawJsonValue());
                        DataCache.users.Validate(id, user);
                        if(callback != null) callback(user);
                    }
                    catch (Exception)
                    {
                        DDebug.Log("Couldn't deserialize: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                        if(callback != null) callback(null);
                    }
                } else
                {
                    DDebug.Log("GetUser nothing received", LogTags.firebaseDb);
                    if(callback != null) callback(null);
                }
            });
        });
    }

    /// <summary>
    /// Builds a FriendsList from the keys under friends/&lt;userId&gt;; the values, written as true
    /// by AddFriend, are not read. When nothing comes back the cache is still validated with an
    /// empty list, while the callback itself gets null.
    /// </summary>
    public void GetFriendsList(string userId, Action<FirebaseDbNodes.FriendsList> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
            return;
        }
        friendsNode.Child(userId).GetValueAsync().ContinueWith((task) =>
        {
            Loom.QueueOnMainThread(() => {
                if(task.IsCompleted && task.Result != null && task.Result.Exists)
                {
                    var friendsList = new FirebaseDbNodes.FriendsList();
                    // For example, children {"u2": true, "u7": true} give friendsIds ["u2", "u7"].
                    friendsList.friendsIds = task.Result.Children.Select(x => x.Key).ToList();
                    DataCache.friendsList.Validate(friendsList);

                    DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);

                    if(callback != null) callback(friendsList);
                } else
                {
                    DDebug.Log("GetFriendsList nothing received", LogTags.firebaseDb);
                    var friendsList = new FirebaseDbNodes.FriendsList();
                    DataCache.friendsList.Validate(friendsList);

                    if(callback != null) callback(null);
                }
            });
        });
    }
		

	/// <summary>
	/// Resolves a social id to the stored user id via facebookUsers/&lt;id&gt;, whose value is the
	/// plain string SaveFacebookUser wrote; a missing or unreadable value gives null.
	/// </summary>
	public void GetFacebookUser(string facebookUserId, Action<string> callback)
	{
		if(!HasAccessToDb)
		{
			DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
			if(callback != null) callback(null);
			return;
		}
		facebookUsersNode.Child(facebookUserId).GetValueAsync().ContinueWith((task) =>
			{
                Loom.QueueOnMainThread(() => {
                    if(task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        try
                        {
                            DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                            var user = task.Result.Value.ToString();
                            if(callback != null) callback(user);
                        }
                        catch (Exception)
                        {
                            DDebug.Log("Couldn't deserialize: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                            if(callback != null) callback(null);
                        }
                    } else
                    {
                        DDebug.Log("GetFacebookUser nothing received", LogTags.firebaseDb);
                        if(callback != null) callback(null);
                    }
                });
			});
	}

    /// <summary>
    /// Reads the player's own daily board for the current server day and caches it through
    /// dailyShootingRangeLeaderboard.Validate.
    /// </summary>
    public void GetShootingRangeDailySocialLeaderboard(Action<FirebaseDbNodes.Leaderboard> callback)
    {
        GetLeaderboard(dailySocialLeaderboardNode.Child(MakeDailyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId)),
            DataCache.dailyShootingRangeLeaderboard.Validate, callback);
    }

    /// <summary>
    /// Weekly twin, keyed by GetServerWeek and cached through
    /// weeklyShootingRangeLeaderboard.Validate.
    /// </summary>
    public void GetShootingRangeWeeklySocialLeaderboard(Action<FirebaseDbNodes.Leaderboard> callback)
    {
        GetLeaderboard(weeklySocialLeaderboardNode.Child(MakeWeeklyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId)),
            DataCache.weeklyShootingRangeLeaderboard.Validate, callback);
    }

    /// <summary>
    /// Shared loader. It takes the cached friends list, adds the player's own id, then reads the
    /// board node. When the node has entries, MakeLeaderboard parses them and adds zero rows for
    /// listed ids with no score. When the node is absent, MakeEmptyLeaderboard lists every id at
    /// zero. Either way the result goes to cacheDataValidator and then to the callback.
    /// </summary>
    public void GetLeaderboard(DatabaseReference leaderboardNode, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, 
        Action<FirebaseDbNodes.Leaderboard> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
            return;
        }
        DataCache.friendsList.GetCopy(delegate(FirebaseDbNodes.FriendsList friendsList)
        {
            if(friendsList == null)
            {
                // No cached list yet: start empty so at least the player's own id is still looked
                // up.
                friendsList = new FirebaseDbNodes.FriendsList();
            }
            // The player is added to the list passed on, so MakeLeaderboard treats the player like
            // any friend when looking for missing scores.
            friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);  
            leaderboardNode.GetValueAsync().ContinueWith((task) =>
            {
                Loom.QueueOnMainThread(() => {
                    DDebug.Log("Get scores " + leaderboardNode, LogTags.firebaseDb);
                    if(task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        // Each child is one player's score entry, keyed by that player's id.
                        var leaderboardData = task.Result.Children.ToList();
                        MakeLeaderboard(friendsList, leaderboardData, cacheDataValidator, callback);
                    } else
                    {
                        MakeEmptyLeaderboard(friendsList, cacheDataValidator, callback);
                    }
                });
            });
        });
    }
    /// <summary>
    /// Reads dailyShootingRanges/&lt;server day&gt; and returns its value as a string map id, or
    /// null when the entry is missing or the database is unavailable.
    /// </summary>
    public void GetDailyMap(Action<string> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
            return;
        }

        // The key uses server time rather than the device clock; before sync it is built from
        // whatever serverTime currently holds.
        string date = GetServerTime().ToString(dateFormat);

        dailyMaps.Child(date).GetValueAsync().ContinueWith((task) =>
        {
            Loom.QueueOnMainThread(() => {
                if (task.IsCompleted && task.Result != null && task.Result.Exists)
                {
                    DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                    var mapID = task.Result.Value.ToString();
                    if(callback != null) callback(mapID);
                }
                else
                {
                    DDebug.Log("GetDailyMap nothing received", LogTags.firebaseDb);
                    if(callback != null) callback(null);
                }
            });
        });
    }

    /// <summary>
    /// Weekly counterpart keyed by GetServerWeek, such as "&lt;year&gt;-12".
    /// </summary>
    public void GetWeeklyMap(Action<string> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
            return;
        }

        string date = GetServerWeek();

        weeklyMaps.Child(date).GetValueAsync().ContinueWith((task) =>
        {
            Loom.QueueOnMainThread(() => {
                if (task.IsCompleted && task.Result != null && task.Result.Exists)
                {
                    DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                    var mapID = task.Result.Value.ToString();
                    if(callback != null) callback(mapID);
                }
                else
                {
                    DDebug.Log("GetWeeklyMap nothing received", LogTags.firebaseDb);
                    if(callback != null) callback(null);
                }
            });
        });
    }

    /// <summary>
    /// Reads the single androidVersion value and returns it as a string, or null when it is absent
    /// or the database is unavailable.
    /// </summary>
    public void GetCurrentBundleVersionCode(Action<string> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
            return;
        }

        version.GetValueAsync().ContinueWith((task) =>
        {
            Loom.QueueOnMainThread(() => {
                if (task.IsCompleted && task.Result != null && task.Result.Exists)
                {
                    DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                    var version = task.Result.Value.ToString();
                    if(callback != null) callback(version);
                }
                else
                {
                    DDebug.Log("Get current bundle version code nothing received", LogTags.firebaseDb);
                    if(callback != null) callback(null);
                }
            });
        });
    }
    #endregion

    #region Events callbacks
    /// <summary>
    /// Listener for friends/&lt;own id&gt;. Errors are logged and dropped. For an existing snapshot
    /// it rebuilds the id list, updates the cache, dispatches friendsListChanged and marks both
    /// leaderboards dirty, because their membership depends on the list. A missing node, meaning no
    /// friends, changes nothing here.
    /// </summary>
    private void OnFriendsListChanged(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            DDebug.LogError("OnFriendsListChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
            return;
        }

        if(args.Snapshot != null && args.Snapshot.Exists)
        {
            var friendsList = new FirebaseDbNodes.FriendsList();
            friendsList.friendsIds = args.Snapshot.Children.Select(x => x.Key).ToList();
            DDebug.Log("OnFriendsListChanged: " + args.Snapshot.GetRawJsonValue(), LogTags.firebaseDb);
            DataCache.friendsList.Validate(friendsList);
            Evt<FirebaseDbNodes.FriendsList>.Dispatch(Events.friendsListChanged, friendsList);
            DataCache.dailyShootingRangeLeaderboard.SetDirty();
            DataCache.weeklyShootingRangeLeaderboard.SetDirty();
        }
    }

    /// <summary>
    /// Rebuilds the daily board straight from the pushed snapshot instead of reading it again,
    /// filling gaps from the cached friends list. It dispatches the result once MakeLeaderboard
    /// finishes, which may be after extra user reads.
    /// </summary>
    private void OnShootingRangeDailySocialLeaderboardChanged(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            DDebug.LogError("OnShootingRangeDailySocialLeaderboardChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
            return;
        }

        DataCache.friendsList.GetCopy(delegate(FirebaseDbNodes.FriendsList friendsList)
        {
            if(friendsList == null)
            {
                friendsList = new FirebaseDbNodes.FriendsList();
            }
            // The player's id is added so the player is checked for a missing score like any
            // friend.
            friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);  
            Action<FirebaseDbNodes.Leaderboard> callback = delegate(FirebaseDbNodes.Leaderboard leaderboard)
            {
                Evt<FirebaseDbNodes.Leaderboard>.Dispatch(Events.shootingRangeDailySocialLeaderboardChanged, leaderboard);
            };
            // When the node is absent the snapshot has no children, so every listed id goes
            // through the zero-score lookup in MakeLeaderboard.
            MakeLeaderboard(friendsList, args.Snapshot.Children.ToList(),DataCache.dailyShootingRangeLeaderboard.Validate,callback);
        });
    }

    /// <summary>
    /// Weekly twin of the daily handler, dispatching shootingRangeWeeklySocialLeaderboardChanged.
    /// </summary>
    private void OnShootingRangeWeeklySocialLeaderboardChanged(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            DDebug.LogError("OnShootingRangeWeeklySocialLeaderboardChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
            return;
        }

        DataCache.friendsList.GetCopy(delegate(FirebaseDbNodes.FriendsList friendsList)
        {
            if(friendsList == null)
            {
                friendsList = new FirebaseDbNodes.FriendsList();
            }
            friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);  
            Action<FirebaseDbNodes.Leaderboard> callback = delegate(FirebaseDbNodes.Leaderboard leaderboard)
            {
                Evt<FirebaseDbNodes.Leaderboard>.Dispatch(Events.shootingRangeWeeklySocialLeaderboardChanged, leaderboard);
            };
            MakeLeaderboard(friendsList, args.Snapshot.Children.ToList(),DataCache.weeklyShootingRangeLeaderboard.Validate,callback);
        });
    }
    #endregion

    #region Save data
    /// <summary>
    /// Writes both profile parts together. The callback reports true once the update task
    /// completes successfully.
    /// </summary>
    public void SaveProfile(string userID, Dictionary<string, object> dataImage, MetadataProfile metadataProfile, Action<bool> callbackSuccess) 
    {
        // An empty id fails at once without touching the database.
        if(string.IsNullOrEmpty(userID))
        {
            callbackSuccess(false);
            return;
        }
        var metadata = metadataProfile.ToDictionary();

        var childUpdates = new Dictionary<string, object>();
        // Both paths go in one UpdateChildrenAsync call, which Firebase applies as a single
        // multi-path update: each listed path is replaced, while other keys under
        // profiles/<userID> are left alone.
        childUpdates["/profiles/" + userID + "/dataimage/"] = dataImage;
        childUpdates["/profiles/" + userID + "/metadata/"] = metadata;

        rootNode.UpdateChildrenAsync(childUpdates).ContinueWith((task) => {
            Loom.QueueOnMainThread(() => {
                if(task.Status == TaskStatus.RanToCompletion) {
                    callbackSuccess(true);
                } else
                {
                    Debug.LogError("Saving profile task not completed");
                    callbackSuccess(false);
                }
            });
        });


    }

    /// <summary>
    /// Merges the User's dictionary into users/&lt;id&gt;. UpdateChildrenAsync overwrites only the
    /// keys it sends, so fields written elsewhere, such as facebookId, survive unless the
    /// dictionary includes them. The write is not awaited and its outcome is not reported.
    /// </summary>
    public void SaveUser(string id, FirebaseDbNodes.User user)
    {
        if(HasAccessToDb && !string.IsNullOrEmpty(id) && user != null)
        {
            usersNode.Child(id).UpdateChildrenAsync(user.ToDictionary());
        } else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            else
                DDebug.LogError("There are missing arguments ( user id: " + id + " Firebase user: " + user + " )", LogTags.firebaseDb);
        }
    }

    /// <summary>
    /// Requires access and two non-empty ids, otherwise it only logs. The two writes are separate
    /// calls and neither is awaited, so one can succeed without the other.
    /// </summary>
    public void SaveFacebookUser(string facebookId, string firebaseId)
    {
        if(HasAccessToDb && !string.IsNullOrEmpty(facebookId) && !string.IsNullOrEmpty(firebaseId))
        {
            // The link is stored in both directions: from the social id to the user id, and as the
            // "facebookId" field on the user node.
            facebookUsersNode.Child(facebookId).SetValueAsync(firebaseId);
            usersNode.Child(firebaseId).Child("facebookId").SetValueAsync(facebookId);
        } else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available",LogTags.defaultTag);
            else
                DDebug.LogError("There are missing arguments ( facebook id: " + facebookId + " firebaseId: " + firebaseId + " )", LogTags.firebaseDb);
        }
    }

    /// <summary>
    /// Fans one score out to the daily boards of the player and every cached friend for the given
    /// date. With friends A and B and own id S, the update holds "&lt;date&gt;_A/S",
    /// "&lt;date&gt;_B/S" and "&lt;date&gt;_S/S", each set to the score dictionary, and is sent as
    /// one multi-path write under leaderboardSocialDaily. The cached daily board is marked dirty
    /// first. It requires access and server time sync, and the date comes from the caller rather
    /// than from the server clock.
    /// </summary>
    public void SaveShootingRangeDailyLeadeboardScore(FirebaseDbNodes.LeaderboardScore score, string date)
    {
        if(HasAccessToDb && HasAccessToServerTime && score != null)
        {
            DataCache.dailyShootingRangeLeaderboard.SetDirty();
            DataCache.friendsList.GetCopy(delegate(FirebaseDbNodes.FriendsList friendsList)
            {
                Loom.QueueOnMainThread(() => {
                    var dictionariesUpdates = new Dictionary<string, object>();

                    // Serialized only for the log line below.
                    string scoreJsonValue = JsonUtility.ToJson(score);

                    if (friendsList == null) {
                        friendsList = new FirebaseDbNodes.FriendsList();
                    }
                    // The player's id is added so the player's own board also receives the score.
                    friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);

                    DDebug.Log("load scores of " + friendsList.friendsIds.Count + " users", LogTags.firebaseDb);
                    for (int i = 0; i < friendsList.friendsIds.Count; i++)
                    {
                        string leaderboardId = MakeDailyShootingRangeLeaderboardId(date, friendsList.friendsIds[i]);
                        // Each key ends in the writer's id, so a board keeps one entry per player
                        // and a new score replaces the previous one for that period.
                        dictionariesUpdates[leaderboardId + "/" + FirebaseManager.Instance.UserId] = score.ToDictionary();
                    }

                    DDebug.Log("SaveLeadeboardScore: " + dictionariesUpdates.Count + " paths - " + date + " " + scoreJsonValue, LogTags.firebaseDb);
                    // Paths are relative to leaderboardSocialDaily; the write is not awaited.
                    dailySocialLeaderboardNode.UpdateChildrenAsync(dictionariesUpdates);
                });
            });
        } else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            else
                DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
        }
    }

    /// <summary>
    /// Weekly fan-out using a week key from the caller, such as "&lt;year&gt;-12". Paths are built
    /// the same way as in the daily version and written under leaderboardSocialWeekly.
    /// </summary>
    public void SaveShootingRangeWeeklyLeadeboardScore(FirebaseDbNodes.LeaderboardScore score, string week)
    {
        if(HasAccessToDb && HasAccessToServerTime && score != null)
        {
            DataCache.friendsList.GetCopy(delegate(FirebaseDbNodes.FriendsList friendsList)
            {
                DataCache.weeklyShootingRangeLeaderboard.SetDirty();
                Loom.QueueOnMainThread(() => {
                    var dictionariesUpdates = new Dictionary<string, object>();

                    string scoreJsonValue = JsonUtility.ToJson(score);

                    if (friendsList == null) {
                        friendsList = new FirebaseDbNodes.FriendsList();
                    }
                    friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);

                    DDebug.Log("load scores of " + friendsList.friendsIds.Count + " users", LogTags.firebaseDb);
                    for (int i = 0; i < friendsList.friendsIds.Count; i++)
                    {
                        string leaderboardId = MakeWeeklyShootingRangeLeaderboardId(week, friendsList.friendsIds[i]);
                        dictionariesUpdates[leaderboardId + "/" + FirebaseManager.Instance.UserId] = score.ToDictionary();
                    }

                    DDebug.Log("SaveLeadeboardScore: " + dictionariesUpdates.Count + " paths - " + week + " " + scoreJsonValue, LogTags.firebaseDb);
                    weeklySocialLeaderboardNode.UpdateChildrenAsync(dictionariesUpdates);
                });
            });
        } else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            else
                DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
        }
    }

    /// <summary>
    /// Writes the invitation JSON to invites/&lt;id&gt; and appends the id to the locally stored
    /// list that CheckAcceptedInvitations reads back. Starting from an empty value, saving "a" and
    /// then "b" stores ";a;b", because the separator is prepended each time.
    /// </summary>
    public void SaveInvitation(string id, FirebaseDbNodes.Invitation invitation)
    {
        if(HasAccessToDb && !string.IsNullOrEmpty(id) && invitation != null)
        {
            invitesNode.Child(id).SetRawJsonValueAsync(JsonUtility.ToJson(invitation));
            ObscuredPrefs.SetString(activeInvitationsPrefsKey,
                                    ObscuredPrefs.GetString(activeInvitationsPrefsKey) + activeInvitationsSeparator.First() + id);
        }
        else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            else
                DDebug.LogError("There are missing arguments ( id: " + id + " invitation: " + invitation + " )", LogTags.firebaseDb);
        }
    }

    /// <summary>
    /// Sets the day's map id under dailyShootingRanges/&lt;server day&gt;, replacing any earlier
    /// value for that day; GetDailyMap reads the same key.
    /// </summary>
    public void SaveDailyMap(string missionId)
    {
        if(HasAccessToDb && !string.IsNullOrEmpty(missionId))
        {
            string date = GetServerTime().ToString(dateFormat);
            dailyMaps.Child(date).SetValueAsync(missionId);
        }
        else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            else
                DDebug.LogError("There are missing arguments ( missioniD: " + missionId + " )", LogTags.firebaseDb);
        }
    }

    /// <summary>
    /// Weekly twin, written under weeklyShootingRanges/&lt;server week&gt;.
    /// </summary>
    public void SaveWeeklyMap(string missionId)
    {
        if(HasAccessToDb && !string.IsNullOrEmpty(missionId))
        {
            string date = GetServerWeek();
            weeklyMaps.Child(date).SetValueAsync(missionId);
        }
        else
        {
            if(!HasAccessToDb)
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            else
                DDebug.LogError("There are missing arguments ( missioniD: " + missionId + " )", LogTags.firebaseDb);
        }
    }

    #endregion

    #region Remove data
    /// <summary>
    /// Deletes users/&lt;id&gt; and only logs the outcome; there is no access check and no
    /// callback.
    /// </summary>
    public void RemoveUser(string id)
    {
        usersNode.Child(id).RemoveValueAsync().ContinueWith(task =>
        {
            Loom.QueueOnMainThread(() => {
                if (task.IsCompleted)
                {
                    DDebug.Log("User removal completed succesfully", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.Log("User removal failed because: " + task.Exception, LogTags.firebaseDb);
                }
            });
        });
    }
    #endregion

    #region Cache refresher
    /// <summary>
    /// Primes the cache: friends list, then both leaderboards, each with a null callback so the
    /// results only go into DataCache. It then starts the day-rollover loop once.
    /// </summary>
    private void CacheData()
    {
        GetFriendsList(FirebaseManager.Instance.UserId, null);
        GetShootingRangeDailySocialLeaderboard(null);
        GetShootingRangeWeeklySocialLeaderboard(null);

        if(CacheRefresherCoroutine == null)
        {
            CacheRefresherCoroutine = CoroutineRunner.Instance.StartCoroutine(CacheRefresher());
        }
    }

    /// <summary>
    /// Endless loop that drives the daily refresh. It records the day of month one day ahead of the
    /// current server time and waits until the server day matches. It then marks both boards dirty,
    /// re-registers listeners on the new period's nodes and reloads both boards.
    /// </summary>
    private IEnumerator CacheRefresher()
    {
        while(true)
        {
            yield return new WaitUntil(()=>DailyChallengeController.isSync);


            // Only the day of month is compared: server day 14 gives 15, and on the 31st this
            // gives 1, which matches once the month rolls over.
            int tomorrow = GetServerTime().Add(new TimeSpan(1,0,0,0,0)).Day;

            //set refresher for daily data
            yield return new WaitUntil(delegate()
                {
                    // Sync is checked again here, so the comparison waits while server time is not
                    // synced.
                    return DailyChallengeController.isSync && GetServerTime().Day == tomorrow;
                });

            DataCache.dailyShootingRangeLeaderboard.SetDirty();
            // The weekly board is marked and reloaded each day too, though its key only changes
            // when GetServerWeek does.
            DataCache.weeklyShootingRangeLeaderboard.SetDirty();

            // Yielding the nested IEnumerator runs it inside this coroutine, so the reloads below
            // start only after the new listeners are attached.
            yield return RegisterFirebaseDbCallbackEvents();
            GetShootingRangeDailySocialLeaderboard(null);
            GetShootingRangeWeeklySocialLeaderboard(null);
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Turns raw board entries into a Leaderboard. Entries that fail JSON parsing are logged and
    /// skipped. Any id in friendsList with no parsed score gets a zero-score row named from its
    /// users node, and these lookups run in parallel. For example, with scores for S and A and a
    /// friendsList of [A, B, S], only B is fetched, giving three rows. Cache validation and the
    /// callback run once, either right away or after all lookups finish.
    /// </summary>
    private void MakeLeaderboard(FirebaseDbNodes.FriendsList friendsList, List<DataSnapshot> leaderboardData, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
    {
        var leaderboard = new FirebaseDbNodes.Leaderboard();
        leaderboard.scores = new List<FirebaseDbNodes.LeaderboardScore>(leaderboardData.Count);
        List<string> friendsWithNoScores = new List<string>();

        for(int i = 0; i < leaderboardData.Count; i++)
        {
            try
            {
                // Each child is parsed on its own, so one malformed entry does not drop the rest.
                var score = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(leaderboardData[i].GetRawJsonValue());
                leaderboard.scores.Add(score);
            }
            catch (Exception)
            {
                DDebug.Log("Couldn't deserialize: " + leaderboardData[i].GetRawJsonValue(), LogTags.firebaseDb);
            }
        }

        for(int i = 0; i < friendsList.friendsIds.Count; i++)
        {
            // Matched by the score's userId field, not by the node key; each id scans the whole
            // score list.
            if(leaderboard.scores.FirstOrDefault(score => score.userId == friendsList.friendsIds[i]) == null)
            {
                friendsWithNoScores.Add(friendsList.friendsIds[i]);
            }
        }

        if(friendsWithNoScores.Count > 0)
        {
            // tasks[i] pairs with friendsWithNoScores[i]; the callback below relies on that index
            // match to assign user ids.
            List<Task<DataSnapshot>> tasks = new List<Task<DataSnapshot>>(friendsWithNoScores.Count);
            for(int i = 0; i < friendsWithNoScores.Count; i++)
            {
                tasks.Add(usersNode.Child(friendsWithNoScores[i]).GetValueAsync());
            }

            // StartCoroutine needs a MonoBehaviour, which this class is not, so CoroutineRunner
            // hosts the wait.
            CoroutineRunner.Instance.StartCoroutine(WaitForAllTasksToFinish(tasks, delegate() {
                Loom.QueueOnMainThread(() => {
                DDebug.Log("Friends data to add empty scores received", LogTags.firebaseDb);
                for(int i = 0; i < tasks.Count(); i++)
                {
                    if(tasks[i].Status == TaskStatus.RanToCompletion && tasks[i].Result != null && tasks[i].Result.Exists)
                    {
                        try
                        {
                            DDebug.Log("Data received: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                            var user = JsonUtility.FromJson<FirebaseDbNodes.User>(tasks[i].Result.GetRawJsonValue());
                            DataCache.users.Validate(friendsWithNoScores[i], user);
                            // Only name, score and userId are filled in; the other constructor
                            // arguments are empty strings or zero.
                            var emptyScore = new FirebaseDbNodes.LeaderboardScore(string.Empty, 0, string.Empty, string.Empty, string.Empty, 0, string.Empty){name = user.name, score = 0, userId = friendsWithNoScores[i]};
                            leaderboard.scores.Add(emptyScore);
                        }
                        catch (Exception)
                        {
                            DDebug.Log("Couldn't deserialize: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                        }
                    } else
                    {
                        DDebug.Log("GetUser task " + i + " failed", LogTags.firebaseDb);
                    }
                }
                // Reached only after every lookup has finished, so the zero rows are in place
                // before caching and the callback.
                cacheDataValidator(leaderboard);
                if(callback != null) callback(leaderboard);
                });
            }));

        } else
        {
            cacheDataValidator(leaderboard);
            if(callback != null) callback(leaderboard);
        }
    }

    /// <summary>
    /// Used when the board node is missing: every id in friendsList is looked up and listed at
    /// score 0, in list order, skipping any whose user read fails or does not parse. With an empty
    /// list no reads start and the wait ends without any lookup, giving an empty board.
    /// </summary>
    private void MakeEmptyLeaderboard(FirebaseDbNodes.FriendsList friendsList, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
    {
        DDebug.Log("Didnt't get any friends - add empty scores",LogTags.firebaseDb);

        List<Task<DataSnapshot>> tasks = new List<Task<DataSnapshot>>(friendsList.friendsIds.Count);
        for(int i = 0; i < friendsList.friendsIds.Count; i++)
        {
            tasks.Add(usersNode.Child(friendsList.friendsIds[i]).GetValueAsync());
        }

        CoroutineRunner.Instance.StartCoroutine(WaitForAllTasksToFinish(tasks, delegate() {
            Loom.QueueOnMainThread(() => {
                // The board is created inside the queued action, after all reads have finished.
                var leaderboard = new FirebaseDbNodes.Leaderboard();
                DDebug.Log("Friends data to add empty scores received", LogTags.firebaseDb);
                for(int i = 0; i < tasks.Count(); i++)
                {
                    if(tasks[i].Status == TaskStatus.RanToCompletion && tasks[i].Result != null && tasks[i].Result.Exists)
                    {
                        try
                        {
                            DDebug.Log("Data received: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                            var user = JsonUtility.FromJson<FirebaseDbNodes.User>(tasks[i].Result.GetRawJsonValue());
                            // Users parsed here are also stored in DataCache.users.
                            DataCache.users.Validate(friendsList.friendsIds[i], user);
                            var emptyScore = new FirebaseDbNodes.LeaderboardScore(string.Empty, 0, string.Empty, string.Empty, string.Empty, 0, string.Empty){name = user.name, score = 0, userId = friendsList.friendsIds[i]};
                            leaderboard.scores.Add(emptyScore);
                        }
                        catch (Exception)
                        {
                            DDebug.Log("Couldn't deserialize: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                        }
                    } else
                    {
                        DDebug.Log("GetUser task " + i + " failed", LogTags.firebaseDb);
                    }
                }
                cacheDataValidator(leaderboard);
                if(callback != null) callback(leaderboard);
                });
        }));
    }

    /// <summary>
    /// Reads the stored invitation ids and fetches each from invites/&lt;id&gt;. The callback fires
    /// once for each invitation whose accepted flag is true, in whatever order the reads finish,
    /// and not at all for pending or missing ones.
    /// </summary>
    public void CheckAcceptedInvitations(Action<FirebaseDbNodes.Invitation> callback)
    {
        if(!HasAccessToDb)
        {
            DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
            if(callback != null) callback(null);
        }
        // RemoveEmptyEntries drops the empty piece before the leading separator, so ";a;b" gives
        // ["a", "b"].
        var activeInvitations = ObscuredPrefs.GetString(activeInvitationsPrefsKey, string.Empty).Split(activeInvitationsSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
        for(int i = 0; i < activeInvitations.Count; i++)
        {
            string inviteId = activeInvitations[i];
            DDebug.Log("Check invite id: " + inviteId, LogTags.firebaseDb);
            invitesNode.Child(inviteId).GetValueAsync().ContinueWith((task) =>
                {
                    Loom.QueueOnMainThread(() => {
                        if(task.IsCompleted && task.Result != null && task.Result.Exists)
                        {
                            var invitation = JsonUtility.FromJson<FirebaseDbNodes.Invitation>(task.Result.GetRawJsonValue());
                            if(invitation.accepted && callback != null)
                            {
                                callback(invitation);
                            }
                        }
                    });
                });
        }
    }

    /// <summary>
    /// Links two players with one multi-path write of friends/&lt;inviter&gt;/&lt;invitee&gt; and
    /// friends/&lt;invitee&gt;/&lt;inviter&gt;, both set to true. Afterwards it reads each player's
    /// own score on their current daily and weekly boards and copies whichever exist into the other
    /// player's board. This lets each player see the other's score already posted this period
    /// without waiting for a new save.
    /// </summary>
    public void AddFriend(string inviterId, string inviteeId)
    {
        Dictionary<string, object> childUpdates = new Dictionary<string, object>();
        childUpdates[inviterId + "/" + inviteeId] = true;
        childUpdates[inviteeId + "/" + inviterId] = true;

        // The score copy starts from this write's continuation, so it never runs before the
        // friendship links are sent.
        friendsNode.UpdateChildrenAsync(childUpdates).ContinueWith((addFriendsTask)=>
            {
                if(addFriendsTask.IsCompleted)
                {
                    Loom.QueueOnMainThread(() => {

                    // Period keys come from the server clock at the moment the friendship write
                    // completes, not when AddFriend was called.
                    string date = FirebaseManager.Instance.Db.GetServerDay();
                    string week = FirebaseManager.Instance.Db.GetServerWeek();
                    string inviterDailyLeaderboardId = MakeDailyShootingRangeLeaderboardId(date, inviterId);
                    string inviteeDailyLeaderboardId = MakeDailyShootingRangeLeaderboardId(date, inviteeId);
                    string inviterWeeklyLeaderboardId = MakeWeeklyShootingRangeLeaderboardId(week, inviterId);
                    string inviteeWeeklyLeaderboardId = MakeWeeklyShootingRangeLeaderboardId(week, inviteeId);

                    // Each read targets the score a player wrote into their own board, for example
                    // "<day>_<inviterId>/<inviterId>".
                    Task<DataSnapshot> inviterDailyScoreTask = dailySocialLeaderboardNode.Child(inviterDailyLeaderboardId).Child(inviterId).GetValueAsync();
                    Task<DataSnapshot> inviteeDailyScoreTask = dailySocialLeaderboardNode.Child(inviteeDailyLeaderboardId).Child(inviteeId).GetValueAsync();
                    Task<DataSnapshot> inviterWeeklyScoreTask = weeklySocialLeaderboardNode.Child(inviterWeeklyLeaderboardId).Child(inviterId).GetValueAsync();
                    Task<DataSnapshot> inviteeWeeklyScoreTask = weeklySocialLeaderboardNode.Child(inviteeWeeklyLeaderboardId).Child(inviteeId).GetValueAsync();

                    var tasks = new List<Task<DataSnapshot>> { inviterDailyScoreTask, inviteeDailyScoreTask, inviterWeeklyScoreTask, inviteeWeeklyScoreTask };
                    CoroutineRunner.Instance.StartCoroutine(WaitForAllTasksToFinish(tasks, delegate()
                        {
                            Loom.QueueOnMainThread(() => {
                                // Reuses the captured childUpdates variable for the daily batch:
                                // the inviter's score goes to the invitee's board and the
                                // invitee's score to the inviter's.
                                childUpdates = new Dictionary<string, object>();

                                if(inviterDailyScoreTask.IsCompleted && inviterDailyScoreTask.Result != null && inviterDailyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        var score = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviterDailyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviteeDailyLeaderboardId + "/" + inviterId] = score.ToDictionary();
                                    }
                                    catch (Exception){}
                                }

                                if(inviteeDailyScoreTask.IsCompleted && inviteeDailyScoreTask.Result != null && inviteeDailyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        var score = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviteeDailyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviterDailyLeaderboardId + "/" + inviteeId] = score.ToDictionary();
                                    }
                                    catch (Exception){}
                                }

                                // Skips the write when neither player has a daily score yet.
                                if(childUpdates.Count > 0)
                                {
                                    dailySocialLeaderboardNode.UpdateChildrenAsync(childUpdates);
                                }

                                // A fresh dictionary keeps the weekly paths, relative to
                                // leaderboardSocialWeekly, apart from the daily ones.
                                childUpdates = new Dictionary<string, object>();

                                if(inviterWeeklyScoreTask.IsCompleted && inviterWeeklyScoreTask.Result != null && inviterWeeklyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        var score = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviterWeeklyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviteeWeeklyLeaderboardId + "/" + inviterId] = score.ToDictionary();
                                    }
                                    catch (Exception){}
                                }

                                if(inviteeWeeklyScoreTask.IsCompleted && inviteeWeeklyScoreTask.Result != null && inviteeWeeklyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        var score = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviteeWeeklyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviterWeeklyLeaderboardId + "/" + inviteeId] = score.ToDictionary();
                                    }
                                    catch (Exception){}
                                }

                                if(childUpdates.Count > 0)
                                {
                                    weeklySocialLeaderboardNode.UpdateChildrenAsync(childUpdates);
                                }

                            });
                        }));
                    });
                }
            });
    }

    /// <summary>
    /// Board ids are "&lt;period&gt;_&lt;userId&gt;"; for a day key and user "u7" this is
    /// "&lt;yyyy-MM-dd&gt;_u7". The overloads below take the period from server time.
    /// </summary>
    public string MakeDailyShootingRangeLeaderboardId(string date, string userId)
    {
        return date + "_" + userId; 
    }

    public string MakeWeeklyShootingRangeLeaderboardId(string week, string userId)
    {
        return week + "_" + userId; 
    }

    /// <summary>
    /// Shorthand for the current server day, used by the listeners and loaders.
    /// </summary>
    public string MakeDailyShootingRangeLeaderboardId(string userId)
    {
        return MakeDailyShootingRangeLeaderboardId(GetServerDay(),userId);
    }

    public string MakeWeeklyShootingRangeLeaderboardId(string userId)
    {
        return MakeWeeklyShootingRangeLeaderboardId(GetServerWeek(),userId);
    }

    /// <summary>
    /// Converts seconds since the Unix epoch to a UTC DateTime; 86400 gives midnight one day after
    /// the epoch.
    /// </summary>
    public System.DateTime TimestampToUtc(long serverTime)
    {
        return new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(serverTime);
    }

    /// <summary>
    /// The same conversion applied to DailyChallengeController.serverTime, so every period key
    /// follows the server clock in UTC.
    /// </summary>
    public DateTime GetServerTime()
    {
        return new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(DailyChallengeController.serverTime);
    }

    public string GetServerDay()
    {
        return GetServerTime().ToString(dateFormat);
    }

    //! [this year]-[week of the year]
    public string GetServerWeek()
    {
        // GetWeekOfYear with FirstDay and Monday counts the partial week from the first day of the
        // year as week 1 and starts a new week on each Monday. At year end the days after the last
        // Monday stay in that year's final week, while the next year's first day begins week 1, so
        // one calendar week can span two keys.
        GregorianCalendar cal = new GregorianCalendar();
        var time = GetServerTime();
        var weekOfYear = cal.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        // No zero padding, so week 5 gives "<year>-5".
        return time.Year + "-" + weekOfYear;
    }

    /// <summary>
    /// Unity's WaitUntil polls each frame until every task reports IsCompleted, which also covers
    /// faulted and cancelled tasks, then runs the callback once. Callers check each task's Status
    /// themselves.
    /// </summary>
    public static IEnumerator WaitForAllTasksToFinish(List<Task<DataSnapshot>> tasks, Action callback)
    {
        // An empty list counts as finished at once.
        Func<bool> allFinished = delegate()
        {
            for (int i = 0; i < tasks.Count; ++i)
            {
                if (false == tasks[i].IsCompleted)
                    return false;
            }
            return true;
        };
        yield return new UnityEngine.WaitUntil(allFinished);
        callback();
    }
    #endregion
}
