/*
 * Hosts a daily and a lifetime LeaderboardView that are given the same leaderboard and user scope,
 * with buttons to cycle leaderboards and switch between global and friends lists. On enable it
 * hides both views behind a loading circle and starts sign-in if needed. It then waits for an
 * authenticated user before showing and refreshing the views. If sign-in fails, the sign-in widget
 * replaces the loading circle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class LeaderboardsTab : MonoBehaviour {
	public GameObject LoadingCircle;

	public LeaderboardView dailyLeaderboard;
	public LeaderboardView lifetimeLeaderboard;
	public UIButtonDelegate globalToggle;
	public UIButtonDelegate friendsToggle;
	public GameObject globalToggleInactive;
	public GameObject friendsToggleInactive;
	public UIButtonDelegate nextLeaderboardButton;
	public UIButtonDelegate previousLeaderboardButton;
	public UILabel leaderboardNameLabel;

	[SerializeField]
	private GameObject SignInWidget;

	public int currentLeaderboard;
	public UserScope currentUserScope;
	public List<LeaderboardManager.Leaderboards> availableLeaderboards;

	#region CallbacksEvents

	private void Start () {
		globalToggle.onClickHandler = OnGlobalLeaderboardClicked;
		friendsToggle.onClickHandler = OnFriendsLeaderboardClicked;
		nextLeaderboardButton.onClickHandler = OnNextLeaderboardClicked;
		previousLeaderboardButton.onClickHandler = OnPreviousLeaderboardClicked;
	}

	private void OnEnable () {
		LoadingCircle.SetActive (true);
		if (SignInWidget != null) {
			SignInWidget.SetActive (false);
		}

		dailyLeaderboard.gameObject.SetActive (false);
		lifetimeLeaderboard.gameObject.SetActive (false);

		// Only the toggle for the other scope is clickable; the current scope shows its inactive
		// version.
		globalToggle.gameObject.SetActive (currentUserScope == UserScope.FriendsOnly);
		friendsToggle.gameObject.SetActive (currentUserScope == UserScope.Global);
		globalToggleInactive.SetActive (currentUserScope == UserScope.Global);
		friendsToggleInactive.SetActive (currentUserScope == UserScope.FriendsOnly);

		if (!SocialManager.IsSignedIn) {
			SocialManager.SignIn (OnSignIn, null, false);
		}

		StartCoroutine (LoadLeaderboards ());
	}

	#endregion

	#region TravelLoading

	private IEnumerator LoadLeaderboards () {
		// This waits with no time limit; Unity stops the coroutine if the tab's GameObject is
		// deactivated meanwhile.
		yield return new WaitWhile (() => !Social.localUser.authenticated);

		if (SignInWidget != null) {
			SignInWidget.SetActive (false);
		}

		LoadingCircle.SetActive (false);
		// The views must be active before RefreshLeaderboards, because ResetView does nothing on
		// an inactive object.
		dailyLeaderboard.gameObject.SetActive (true);
		lifetimeLeaderboard.gameObject.SetActive (true);
		RefreshLeaderboards ();
	}

	#endregion

	#region Private

	private void RefreshLeaderboards () {
		leaderboardNameLabel.text = LeaderboardManager.GetLeaderboardLocalizedName (availableLeaderboards [currentLeaderboard]);

		// Only the leaderboard and user scope are copied into the views; each view keeps its own
		// time scope.
		dailyLeaderboard.leaderboard = lifetimeLeaderboard.leaderboard =
			availableLeaderboards [currentLeaderboard];

		dailyLeaderboard.userScope = lifetimeLeaderboard.userScope =
			currentUserScope;

		dailyLeaderboard.ResetView ();
		lifetimeLeaderboard.ResetView ();
	}

	#endregion

	#region UIButtonsCallbacks

	private void OnGlobalLeaderboardClicked () {
		globalToggle.gameObject.SetActive (false);
		friendsToggle.gameObject.SetActive (true);
		globalToggleInactive.SetActive (true);
		friendsToggleInactive.SetActive (false);

		currentUserScope = UserScope.Global;
		RefreshLeaderboards ();
	}

	private void OnFriendsLeaderboardClicked () {
		globalToggle.gameObject.SetActive (true);
		friendsToggle.gameObject.SetActive (false);
		globalToggleInactive.SetActive (false);
		friendsToggleInactive.SetActive (true);

		currentUserScope = UserScope.FriendsOnly;
		RefreshLeaderboards ();
	}

	private void OnNextLeaderboardClicked () {
		// Wraps around: with 3 leaderboards, next from index 2 goes to 0.
		currentLeaderboard++;

		if (currentLeaderboard >= availableLeaderboards.Count) {
			currentLeaderboard = 0;
		}

		RefreshLeaderboards ();
	}

	private void OnPreviousLeaderboardClicked () {
		// With 3 leaderboards, previous from index 0 goes to 2.
		currentLeaderboard--;

		if (currentLeaderboard < 0) {
			currentLeaderboard = availableLeaderboards.Count - 1;
		}

		RefreshLeaderboards ();
	}

	private void OnSignIn (System.Boolean success) {
		// Success needs no action here, since LoadLeaderboards resumes once the user is
		// authenticated.
		if (!success) {
			LoadingCircle.SetActive (false);
			if (SignInWidget != null) {
				SignInWidget.SetActive (true);
			}
		}
	}

	#endregion
}
