/*
 * Fills a scrolling grid with leaderboard scores fetched in batches through
 * LeaderboardScoresDownloader. ResetView wipes the list and requests the first batch. Update then
 * asks for the next batch whenever the loading circle scrolls high enough, until a short batch
 * marks the end or the list is full. isDownloading lets only one request run at a time, and
 * appendedScores, keyed by place, stops the same place from being added twice.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;
using System.Collections;

public class LeaderboardView : MonoBehaviour {

	const int LEADERBOARD_MAX_SIZE = 50;

	public UIGrid content;
	public UIScrollView scrollview;

	public GameObject loadingCircle;
	public GameObject scoreViewPrefab;

	public LeaderboardManager.Leaderboards leaderboard;
	public UserScope userScope;
	public TimeScope timeScope;

	[Range(1, 25)]
	public int scoreBatchSize;

	private LeaderboardScoresDownloader scoreDownloader;
	private Range lastLoadedScoresRange = new Range ();
	private bool downloadedAllScores;
	private bool isDownloading;
	private Dictionary<int, LeaderboardScoreView> appendedScores = new Dictionary<int, LeaderboardScoreView> ();

	#region Public

	public void Clear () {
		// preserve loading circle
		loadingCircle.transform.SetParent (content.transform.parent);

		for (int i = content.transform.childCount - 1; i >= 0; i--) {
			var child = content.transform.GetChild (i);
			// Children are moved out of the grid before Destroy, which Unity defers to the end of
			// the frame, so the Reposition below no longer lays them out.
			child.SetParent (content.transform.parent);
			Destroy (child.gameObject);
		}

		// restore loading circle
		loadingCircle.transform.SetParent (content.transform);

		content.Reposition ();
	}

	public void ResetView () {
		// Coroutines cannot start on an inactive object, so an inactive view does nothing here.
		if (gameObject.activeInHierarchy) {
			scoreDownloader = null;
			lastLoadedScoresRange = new Range ();
			downloadedAllScores = false;
			isDownloading = false;

			appendedScores = new Dictionary<int, LeaderboardScoreView> ();
			Clear ();
			scrollview.ResetPosition ();
			StopAllCoroutines ();
			StartCoroutine (DownloadScores (new Range (1, scoreBatchSize)));
		}
	}

	public void AddScore (LeaderboardScoresDownloader.Score score) {
		if (!appendedScores.ContainsKey (score.place) && appendedScores.Count <= LEADERBOARD_MAX_SIZE) {
			var instance = Instantiate (scoreViewPrefab).GetComponent<LeaderboardScoreView> ();
			appendedScores.Add (score.place, instance);
			// Zero-padding the place makes name order match numeric order, e.g. 0000000009 sorts
			// before 0000000010.
			instance.gameObject.name = score.place.ToString ("D10");
			instance.SetScore (score);

			instance.transform.parent = content.transform;
			instance.transform.localScale = Vector3.one;
		}
	}

	#endregion

	#region Travel

	private bool IsLookingAtLastScores () {
		return loadingCircle.transform.position.y > -1.1f;
	}

	private IEnumerator DownloadScores (Range range) {
		if (!isDownloading) {
			if (scoreDownloader == null) {
				scoreDownloader = new LeaderboardScoresDownloader ();
			}

			isDownloading = true;
			loadingCircle.SetActive (true);
			content.Reposition ();

			do {
				// Only range.count is passed to the downloader; range.from is just recorded below.
				// The request is sent again until its status is succeeded.
				scoreDownloader.DownloadMoreScores (
					LeaderboardManager.GetLeaderboardId (leaderboard),
					timeScope,
					userScope,
					range.count
				);

				yield return new WaitWhile (() => scoreDownloader.status == LeaderboardScoresDownloader.Status.inProgress);
			} while (scoreDownloader.status != LeaderboardScoresDownloader.Status.succeeded);

			if (scoreDownloader.LocalUserScore != null)
				AddScore (scoreDownloader.LocalUserScore);
			for (int i = 0; i < scoreDownloader.DownloadedScores.Count; ++i) {
				AddScore (scoreDownloader.DownloadedScores [i]);
			}

			// The recorded range feeds DownloadMoreScores; a batch shorter than requested, such as
			// 12 of 25, also sets downloadedAllScores and stops further loads.
			lastLoadedScoresRange.from = range.from;
			lastLoadedScoresRange.count = scoreDownloader.DownloadedScores.Count;

			// there are less scores
			downloadedAllScores = range.count > scoreDownloader.DownloadedScores.Count;

			isDownloading = false;
			loadingCircle.SetActive (false);
			content.Reposition ();
		}
	}

	private IEnumerator DownloadMoreScores () {
		// The next range starts after the recorded one: from 1 with 10 scores gives a start of 12.
		yield return StartCoroutine (DownloadScores (new Range (lastLoadedScoresRange.from + lastLoadedScoresRange.count + 1, scoreBatchSize)));
	}

	#endregion

	#region CallbacksEvents

	private void OnEnable () {
		loadingCircle.SetActive (false);
	}

	private void Update () {
		// start downloading when user is at the bottom of the page
		if (IsLookingAtLastScores () && // when looking at items
			!downloadedAllScores && // false when there are no more scores on server
			!isDownloading && // false when requesting for more
			appendedScores.Count < LEADERBOARD_MAX_SIZE) { // false if there are enough loaded

			StartCoroutine (DownloadMoreScores ());
		}
	}

	#endregion

}
