/*
 * Shows the daily or weekly shooting-range leaderboard for the mode selected in
 * PlayShootingRangeScreen. ResetView clears the rows and calls DownloadScores, which asks the
 * Firebase data cache for a copy; OnScoresDownloaded then sorts the entries, numbers them from
 * place 1 and hands each to AddScore, which creates one row per place. While enabled, the view
 * listens for leaderboard change events and rebuilds itself when the changed board matches the
 * selected mode. The local user's last place and score are kept in static properties for other
 * code to read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class ShootingRangeLeaderboardView : MonoBehaviour
{
    private const int LEADERBOARD_MAX_SIZE = 50;

    public UIGrid content;
    public UIScrollView scrollview;

    public GameObject loadingCircle, scoreViewPrefab;

    private ShootingRangeLeaderboardScoreView.Score.ScoreFormatting scoreFormatting;

    /// <summary>
    /// Rows keyed by place; it blocks duplicate places and counts rows against
    /// LEADERBOARD_MAX_SIZE.
    /// </summary>
    private Dictionary<int, ShootingRangeLeaderboardScoreView> appendedScores = new Dictionary<int, ShootingRangeLeaderboardScoreView>();

	/// <summary>
	/// Set whenever AddScore receives the local user's entry, and kept after the view is cleared.
	/// </summary>
	public static string LastLocalUserScore { get; private set; }
	public static int LastLocalUserPlace { get; private set; }

	private void OnEnable()
	{
		loadingCircle.SetActive(false);

		EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Register("FirebaseDbHandler.shootingRangeDailySocialLeaderboardChanged", OnDailyLeaderboardChanged);
		EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Register("FirebaseDbHandler.shootingRangeWeeklySocialLeaderboardChanged", OnWeeklyLeaderboardChanged);
	}

	private void OnDisable()
	{
		EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Unregister("FirebaseDbHandler.shootingRangeDailySocialLeaderboardChanged", OnDailyLeaderboardChanged);
		EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Unregister("FirebaseDbHandler.shootingRangeWeeklySocialLeaderboardChanged", OnWeeklyLeaderboardChanged);
	}

	private void OnDailyLeaderboardChanged(FirebaseDbNodes.Leaderboard l)
	{
		if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
		{
			// The formatting from the last ResetView is reused.
			ResetView(scoreFormatting);
		}
	}

	private void OnWeeklyLeaderboardChanged(FirebaseDbNodes.Leaderboard l)
	{
		if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.weeklyChallenge)
		{
			ResetView(scoreFormatting);
		}
	}

	public void Clear()
    {
        // The loading circle is moved out first so the loop does not destroy it, then put back
        // under the grid afterwards.
        loadingCircle.transform.SetParent(content.transform.parent);

        for (int i = content.transform.childCount - 1; i >= 0; i--)
        {
            var child = content.transform.GetChild(i);
            // Destroy takes effect later in the frame, so each child is detached first to keep it
            // out of the Reposition below.
            child.SetParent(content.transform.parent);
            Destroy(child.gameObject);
        }

        loadingCircle.transform.SetParent(content.transform);
        content.Reposition();
    }

    public void ResetView(ShootingRangeLeaderboardScoreView.Score.ScoreFormatting scoreFormatting)
    {
        this.scoreFormatting = scoreFormatting;
        // A fresh dictionary lets every place be added again after the rows are cleared.
        appendedScores = new Dictionary<int, ShootingRangeLeaderboardScoreView>();
        Clear();
        content.Reposition();
        scrollview.ResetPosition();
        DownloadScores();
    }

	public void AddScore(ShootingRangeLeaderboardScoreView.Score score, ShootingRangeLeaderboardScoreView.Score.ScoreFormatting scoreFormatting)
    {
		if(score.isLocalUser)
		{
			LastLocalUserPlace = score.place;
			// Time scores are stored formatted, so 75430 is stored as "1:15.43s"; int.Parse throws
			// if the text is not a number.
			LastLocalUserScore = scoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points ? score.score : ShootingRangeLeaderboardScoreView.FormatTimeScore(int.Parse(score.score));
		}

        // A repeated place or a 51st row is ignored.
        if (!appendedScores.ContainsKey(score.place) // prevent duplications
            && appendedScores.Count < LEADERBOARD_MAX_SIZE)  // don't exceed wanted size
        {
            var infoObject = Instantiate(scoreViewPrefab).GetComponent<ShootingRangeLeaderboardScoreView>();
            appendedScores.Add(score.place, infoObject);
            // Zero-padded so that name order matches place order: 7 becomes "0000000007" and sorts
            // before "0000000012".
            infoObject.gameObject.name = score.place.ToString("D10");

            infoObject.SetScore(score, scoreFormatting);
            infoObject.transform.parent = content.transform;
            infoObject.transform.localPosition = Vector3.zero;
            infoObject.transform.localScale = Vector3.one;
        }
    }

    private bool IsLookingAtLastScores()
    {
        // Compares the loading circle's world y position with a fixed threshold.
        return loadingCircle.transform.position.y > -1.1f;
    }

    private void DownloadScores()
    {
        loadingCircle.SetActive(true);
        content.Reposition();
        scrollview.ResetPosition();

        const float MAX_CACHE_TIME = float.PositiveInfinity;

        // For any other mode nothing is requested, and the loading circle stays visible.
        if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
        {
            FirebaseManager.Instance.Db.DataCache.dailyShootingRangeLeaderboard.GetCopy(OnScoresDownloaded, MAX_CACHE_TIME);
        }
        else if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.weeklyChallenge)
        {
            FirebaseManager.Instance.Db.DataCache.weeklyShootingRangeLeaderboard.GetCopy(OnScoresDownloaded, MAX_CACHE_TIME);
        }
    }

    void OnScoresDownloaded(FirebaseDbNodes.Leaderboard leaderboard)
    {
        // Hidden even when the leaderboard is null; then no rows are added.
        loadingCircle.SetActive(false);

        if (leaderboard != null && leaderboard.scores != null)
        {
            if (scoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.time)
            {
                // Fastest first, with zero or negative times moved to the end: 0, 5200 and 4800
                // become 4800, 5200, 0.
                leaderboard.scores = leaderboard.scores.OrderBy(entry => entry.score <= 0 ? int.MaxValue : entry.score).ToList();
            }
            else
            {
                leaderboard.scores = leaderboard.scores.OrderByDescending(entry => entry.score).ToList();
            }

            for (int i = 0; i < leaderboard.scores.Count; ++i)
            {
                var score = new ShootingRangeLeaderboardScoreView.Score
                {
                    name = leaderboard.scores[i].name,
                    rank = leaderboard.scores[i].rank,
                    weapon = leaderboard.scores[i].weapon,
                    skin = leaderboard.scores[i].skin,
                    place = i + 1,
                    score = leaderboard.scores[i].score.ToString(),
                    isLocalUser = leaderboard.scores[i].userId == FirebaseManager.Instance.UserId
                };

                AddScore(score, scoreFormatting);
            }

            content.Reposition();
            scrollview.ResetPosition();
        }
    }

    /// <summary>
    /// Adds 35 made-up rows after 1.5 s. Points go down from 10000 by 235 per row, so row 35 has
    /// 2010. Times are (i + 1) * 16000 ms plus a random 0–99 ms.
    /// </summary>
    private IEnumerator MockData()
    {
        yield return new WaitForSeconds(1.5f);

        List<WeaponItem> allWeapons = EquipmentManager.Instance.GetAllAvailableWeapons();

        for (int i = 0; i < 35; i++)
        {
            var score = new ShootingRangeLeaderboardScoreView.Score
            {
                isLocalUser = false,
                name = EnemyNameRandomizer.NextRandomName,
                weapon = allWeapons[ UnityEngine.Random.Range(0, allWeapons.Count - 1) ].gearName,
                place = i + 1,
                rank = UnityEngine.Random.Range(0, UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks.ranks.Count - 1),
                score = scoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points ? (10000 - i * 235).ToString() : (((i + 1) * 16 * 1000) + UnityEngine.Random.Range(0, 100)).ToString()
            };

            AddScore(score, scoreFormatting);
        }

        content.Reposition();
        scrollview.ResetPosition();
    }
}
