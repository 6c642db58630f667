using System;
using System.Collections;
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;

/// <summary>
/// Signs the player in to Firebase, owns the database handler, checks the installed version
/// against the one published in the database and sends the Firebase analytics events. It lives
/// for the whole run.
/// </summary>
public class FirebaseManager : UnityHelpers.MonoSingleton<FirebaseManager>
{
	public const string ON_SIGN_IN_EVENT = "FirebaseManager_ON_SIGN_IN";

	public enum SignInMode
	{
		/// <summary>A Firebase account of its own, without another platform's id.</summary>
		anonymous,
		/// <summary>The account is tied to the id of the social platform the player signed in to.</summary>
		custom
	}

	/// <summary>
	/// Analytics events a mission can send when it is completed; Empty sends nothing.
	/// </summary>
	public enum FirebaseEvent
	{
		Empty = 0,
		TutorialCompleted,
		HarborBossCompleted,
		MetroBossCompleted,
		DesertBossCompleted
	}

	public class Leaderboards
	{
		public enum LeaderMode
		{
			daily,
			weekly
		}
	}

	private const string PLAYER_DEFAULT_NAME = "Player";

	private FirebaseAuth _auth;
	private bool _signInPending;
	private string _username = string.Empty;

	public static FirebaseManager Instance { get { return instance; } }

	public bool IsInitialized { get; private set; }
	public bool IsSignedIn { get; private set; }
	public bool VersionChecked { get; private set; }
	public bool IsLatestVersion { get; private set; }
	public string UserId { get; private set; }
	public FirebaseDbHandler Db { get; private set; }

	/// <summary>
	/// The Facebook name once the player is linked, else the name stored on the user node, else
	/// the social platform's name.
	/// </summary>
	public string Username
	{
		get
		{
			if (FacebookManager.Instance != null && !string.IsNullOrEmpty(FacebookManager.Instance.User.name))
			{
				return FacebookManager.Instance.User.name;
			}
			if (!string.IsNullOrEmpty(_username))
			{
				return _username;
			}
			return PLAYER_DEFAULT_NAME;
		}
	}

	public static void SendFirebaseEvent(FirebaseEvent firebaseEvent)
	{
		if (firebaseEvent == FirebaseEvent.Empty)
		{
			return;
		}
		if (!instance.IsInitialized)
		{
			DDebug.LogWarning("Firebase event " + firebaseEvent + " not sent, Firebase not initialized", LogTags.firebase);
			return;
		}
		FirebaseAnalytics.LogEvent(firebaseEvent.ToString());
	}

	#region Unity Events

	public override void Init()
	{
		if (IsInitialized)
		{
			return;
		}
		DontDestroyOnLoad(gameObject);

		// The database handler starts its work through CoroutineRunner.
		if (CoroutineRunner.Instance == null)
		{
			gameObject.AddComponent<CoroutineRunner>();
		}

		_auth = FirebaseAuth.DefaultInstance;
		Db = new FirebaseDbHandler();
		IsInitialized = true;
		Db.Initialize();
	}

	#endregion

	#region API

	/// <summary>
	/// Signs in once; later calls answer with the current state. With the custom mode the player
	/// signs in with the Play Games account, and the given id of the social platform is stored on
	/// the user node.
	/// </summary>
	public void SignIn(SignInMode mode, string customId, Action<bool> onSignedIn)
	{
		if (onSignedIn == null)
		{
			onSignedIn = (success) => { };
		}
		if (IsSignedIn)
		{
			onSignedIn(true);
			return;
		}
		if (_signInPending)
		{
			onSignedIn(false);
			return;
		}
		if (mode == SignInMode.custom && string.IsNullOrEmpty(customId))
		{
			DDebug.LogError("Custom Firebase sign in without an id", LogTags.firebase);
			onSignedIn(false);
			return;
		}

		_signInPending = true;
		System.Threading.Tasks.Task signInTask = mode == SignInMode.custom
			? _auth.SignInWithCredentialAsync(PlayGamesAuthProvider.GetCredential(GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode()))
			: _auth.SignInAnonymouslyAsync();
		StartCoroutine(WaitForTask(signInTask, () =>
		{
			_signInPending = false;
			FirebaseUser user = _auth.CurrentUser;
			if (TaskFailed(signInTask) || user == null)
			{
				DDebug.LogError("Firebase sign in failed: " + signInTask.Exception, LogTags.firebase);
				onSignedIn(false);
				return;
			}

			UserId = user.UserId;
			IsSignedIn = true;
			DDebug.Log("Signed in to Firebase as " + UserId, LogTags.firebase);

			if (mode == SignInMode.custom)
			{
				FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(UserId).Child("playgamesId").SetValueAsync(customId);
				if (Social.localUser != null && !string.IsNullOrEmpty(Social.localUser.userName))
				{
					_username = Social.localUser.userName;
				}
			}
			ReadStoredUsername();
			CheckVersion();

			Evt<string>.Dispatch(ON_SIGN_IN_EVENT, UserId);
			onSignedIn(true);
		}));
	}

	/// <summary>
	/// Links the Facebook account to the signed-in player and records both ids in the database, so
	/// friends find each other. A Facebook account already recorded for this player counts as
	/// linked.
	/// </summary>
	public void LinkToFirebase(string token, string fbId, Action<bool> onLinked)
	{
		if (onLinked == null)
		{
			onLinked = (success) => { };
		}
		if (!IsSignedIn || _auth.CurrentUser == null || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(fbId))
		{
			DDebug.LogError("Can't link Facebook to Firebase: not signed in or no token", LogTags.firebase);
			onLinked(false);
			return;
		}

		Db.GetFacebookUser(fbId, (linkedUserId) =>
		{
			if (linkedUserId == UserId)
			{
				onLinked(true);
				return;
			}

			Credential credential = FacebookAuthProvider.GetCredential(token);
			System.Threading.Tasks.Task linkTask = _auth.CurrentUser.LinkWithCredentialAsync(credential);
			StartCoroutine(WaitForTask(linkTask, () =>
			{
				if (TaskFailed(linkTask))
				{
					DDebug.LogError("Linking Facebook to Firebase failed: " + linkTask.Exception, LogTags.firebase);
					onLinked(false);
					return;
				}
				Db.SaveFacebookUser(fbId, UserId);
				onLinked(true);
			}));
		});
	}

	#endregion

	#region Helpers

	/// <summary>
	/// The version published under "androidVersion" is the newest bundle version code. No published
	/// version means this one counts as the newest.
	/// </summary>
	private void CheckVersion()
	{
		Db.GetCurrentBundleVersionCode((publishedVersion) =>
		{
			int publishedCode;
			if (!string.IsNullOrEmpty(publishedVersion) && int.TryParse(publishedVersion, out publishedCode))
			{
				IsLatestVersion = CurrentBundleVersion.bundleVersionCode >= publishedCode;
			}
			else
			{
				IsLatestVersion = true;
			}
			VersionChecked = true;
			DDebug.Log("Version checked: installed " + CurrentBundleVersion.bundleVersionCode + ", published " + publishedVersion + ", latest = " + IsLatestVersion, LogTags.firebase);
		});
	}

	private void ReadStoredUsername()
	{
		Db.GetUser(UserId, (user) =>
		{
			if (user != null && !string.IsNullOrEmpty(user.name))
			{
				_username = user.name;
			}
		});
	}

	private static bool TaskFailed(System.Threading.Tasks.Task task)
	{
		return task.IsFaulted || task.IsCanceled;
	}

	/// <summary>
	/// Firebase finishes its tasks off the main thread; the result is handled on the main thread
	/// in the first frame after the task ends.
	/// </summary>
	private IEnumerator WaitForTask(System.Threading.Tasks.Task task, System.Action onDone)
	{
		yield return new WaitUntil(() => task.IsCompleted);
		onDone();
	}

	#endregion
}
