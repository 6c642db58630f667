using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Static socials services wrapper class that makes back-end functionalities easier to use.
/// </summary>
public static class SocialManager {
	
	/// <summary>
	/// Each Description holds the service event ID that GetEventId returns for that member.
	/// </summary>
	public enum Events {
		[Description("EVENT_ID_SOFT_EARNED")]
		softEarned,
		[Description("EVENT_ID_SOFT_SPENT")]
		softSpent,
		[Description("EVENT_ID_HARD_EARNED")]
		hardEarned,
		[Description("EVENT_ID_HARD_SPENT")]
		hardSpent
	}

	/// <summary>
	/// Boolenan value that tells us is socials being used currently.
	/// </summary>
	public static bool isUsingService { 
		// With no stored key the service counts as in use.
		get { return ObscuredPrefs.GetBool (isUsingServiceKey, true); }
		private set { ObscuredPrefs.SetBool (isUsingServiceKey, value); } 
	}

	/// <summary>
	/// Value that tells us is it first time player tries to sign in.
	/// </summary>
	static bool isFirstTryToSignIn { get { return !ObscuredPrefs.HasKey (isUsingServiceKey); } }
	/// <summary>
	/// Value that tells us is player signed in.
	/// </summary>
	public static bool IsSignedIn { get { return Social.localUser != null && Social.localUser.authenticated; } }
    
    /// <summary>
    /// Value to track is user tried logging in with social connect
    /// </summary>
    static bool _socialSignInPending = false;

	const string isUsingServiceKey = "UsePlayGames";

	const string operationInProgressPopupName = "OperationInProgressPopup";
	const string okCancelPopupName = "OkCancelPopup";
	const string infoPopupName = "InfoPanelPopup";

	const string operationInProgressPopupChildName = "Operation In Progress";
	const string okCancelPopupChildName = "OkCancelPanel";
	const string infoPopupChildName = "InfoPanel";

	static bool _achievementsRestored = false;
	public static bool CanSaveTrackableData = false;

	/// <summary>
	/// Use this method to authenticate user to social network.
	/// </summary>
	public static void SignIn(Action<bool> onSocialSignIn = null, Action<bool> onSocialFirebaseSignIn = null, bool silentMode = false) {
		if (onSocialSignIn == null) {
			onSocialSignIn = (success) => {
				// do nothing
			};
		}
        if (onSocialFirebaseSignIn == null) {
            onSocialFirebaseSignIn = (success) => {
                // do nothing
            };
        }
        // While an authentication is in flight, further calls fail at once instead of starting a
        // second one.
        if (_socialSignInPending) {
            onSocialSignIn(false);
            onSocialFirebaseSignIn(false);
            return;
        }
		// Already authenticated: report success and pass on the current Firebase state without
		// authenticating again.
		if (IsSignedIn) {
			onSocialSignIn(true);
            onSocialFirebaseSignIn(FirebaseManager.Instance.IsSignedIn);
			return;
		}

        _socialSignInPending = true;
		// Clears the pending flag before calling onSocialSignIn, so that callback may start a new
		// sign-in.
		Action<bool> handleResult = (result) => {
            DDebug.Log("---- result of sign in in is(SocialManager.SignIn)" +result);
            OnSignIn (result);
			if (result) {
				Evt<string>.Dispatch("GameAnalytics.PlayerStats", "afterSignIn");
                if (Social.localUser != null)
                {
                    // The social user ID is the custom ID for the Firebase sign-in; Firebase
                    // reports through onSocialFirebaseSignIn.
                    FirebaseManager.Instance.SignIn(FirebaseManager.SignInMode.custom, Social.localUser.id, onSocialFirebaseSignIn);
                }
                else
                {
                    onSocialFirebaseSignIn(false);
                }
			}
            else
            {
                onSocialFirebaseSignIn(false);
            }
			_socialSignInPending = false;
			onSocialSignIn (result);
		};
		// Activate makes Play Games the Social platform before authenticating; the server auth code
		// it then hands out signs the player in to Firebase.
		GooglePlayGames.PlayGamesPlatform.InitializeInstance (new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder ().RequestServerAuthCode (false).Build ());
		GooglePlayGames.PlayGamesPlatform.Activate ();
		GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(handleResult, silentMode);
	}

	/// <summary>
	/// Opens user interface for achievements.
	/// </summary>
	public static void ShowAchievements() {
		if (IsSignedIn) {
			Social.ShowAchievementsUI();
		} else {;
			// If sign-in succeeds, ShowAchievementsOnSignIn calls back here and the UI opens.
			SignIn(ShowAchievementsOnSignIn);
		}
	}

	/// <summary>
	/// Opens user interface for leaderboards.
	/// </summary>
	public static void ShowLeaderboards() {
		if (IsSignedIn) {
			Social.ShowLeaderboardUI();
		} else {
			SignIn(ShowLeaderboardsOnSignIn);
		}
	}

	/// <summary>
	/// Increments social event by given value.
	/// </summary>
	public static void IncrementEvent(Events gameEvent, int value = 1) {
		if (IsSignedIn) {
			// Negative values would wrap when cast to uint.
			GooglePlayGames.PlayGamesPlatform.Instance.Events.IncrementEvent (GetEventId (gameEvent), (uint)value);
		}
	}
		
	/// <summary>
	/// Gets the event identifier that matches the value of the given Events enum.
	/// </summary>
	public static string GetEventId(Events value){
		FieldInfo fi = value.GetType().GetField(value.ToString());

		DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

		// Throws if a member has no Description attribute.
		return attributes[0].Description;
	}

	public static void ShowAchievementsOnSignIn(bool result) {
		if (result) {
			ShowAchievements();
		}
	}

	public static void ShowLeaderboardsOnSignIn(bool result) {
		if (result) {
			ShowLeaderboards();
		}
	}

	static void OnSignIn(bool result) {
		if (result) {
			// These handlers are registered on every successful sign-in with new lambdas, so
			// repeated sign-ins add more counters per event.
			EvtBase<EvtDelegate<int>>.Register("SpendSoftCurrency", (amount) => {IncrementEvent(Events.softSpent, amount);});
			EvtBase<EvtDelegate<int>>.Register("SpendHardCurrency", (amount) => {IncrementEvent(Events.hardSpent, amount);});
			EvtBase<EvtDelegate<int>>.Register("EarnSoftCurrency", (amount) => {IncrementEvent(Events.softEarned, amount);});
			// The event name must match the dispatcher's spelling exactly to be received.
			EvtBase<EvtDelegate<int>>.Register("EarnHardCurrency", (amount) => {IncrementEvent(Events.hardEarned, amount);});

			if(CanSaveTrackableData == true){
				RestorreAchievements ();
			}
            DDebug.Log("---- Setting isUsingService to true");
			isUsingService = true;
		} else {
            DDebug.Log("---- Setting isUsing service to false");
            isUsingService = false;
		}
	}

	/// <summary>
	/// Loads saved achievements and sets state to locked.
	/// </summary>
	public static void RestorreAchievements() {
		// Restores at most once per run, and only while signed in.
		if (_achievementsRestored == false && IsSignedIn) {
			AchievementManager.RestoreAchievements ();
			_achievementsRestored = true;
		}
	}
}
