using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Loads leaderboard scores page by page from Play Games, resolves player names, and fills
/// DownloadedScores with the latest page.
/// </summary>
public class LeaderboardScoresDownloader
{
    public class Score
    {
        /// <summary>
        /// -1 marks a place or rank that could not be read.
        /// </summary>
        public const int unknown = -1;
        public int place = unknown;
        public string name = string.Empty;
        public string score = string.Empty;
        public int rank = unknown;
        public Texture2D image;
        public bool isLocalUser;
    }

    public enum Status
    {
        idle = 0x00,
        inProgress,
        failed,
        succeeded
    }

    public List<Score> DownloadedScores { get; private set; }
    public Score LocalUserScore { get; private set; }
	//GooglePlayLeaderboard
    private ILeaderboard leaderboard;
    private int downloadedScores;
	//will be saved for when the user wants to download more scores from the server.
    private LeaderboardScoreData leaderboardScoreData;
    /// <summary>
    /// Static and never changed here; the status field is what blocks overlapping requests.
    /// </summary>
    private static bool isDownloading = false;

    public Status status { get; private set; }

    public LeaderboardScoresDownloader()
    {
        status = Status.idle;
    }

    public void DownloadMoreScores(string id, TimeScope timeScope, UserScope userScope, int count)
    {
        // Only one request at a time; later calls return without doing anything until it finishes.
        if (status == Status.inProgress) {
            return;
        }

        status = Status.inProgress;
		
		//create a Leaderboard object that will container the scores we want to dowload.
        leaderboard = Social.CreateLeaderboard();
        leaderboard.id = id;
        leaderboard.timeScope = timeScope;
        leaderboard.userScope = userScope;

		//the range that we want to download
        leaderboard.range = new UnityEngine.SocialPlatforms.Range(downloadedScores + 1, count);

		//GooglePlay way of selecting whether we want to download scores of firend only or all 
        LeaderboardCollection collection = userScope == UserScope.Global ? LeaderboardCollection.Public : LeaderboardCollection.Social;
      
		//GooglePlay way of selecting whether we want to download weekly scores or all time scores
        LeaderboardTimeSpan timeSpan = LeaderboardTimeSpan.Daily;

        if (timeScope == TimeScope.AllTime) {
            timeSpan = LeaderboardTimeSpan.AllTime;
        } else if (timeScope == TimeScope.Week) {
            timeSpan = LeaderboardTimeSpan.Weekly;
        }
		
        //if the user wants to load more scores after the initial downloaded score, 
        //we will use the first downloaded object to complete the scorting of the next downloaded scores
        //if it's the first time we download the scores, we just download the first - 50 scores
        //WARNING: the first downloaded scores can never be ordered after the GetNextPage use. This is the way they've implemented the dowload method, that this scenario is not possible.
        if (leaderboardScoreData == null) {
            PlayGamesPlatform.Instance.LoadScores(leaderboard.id, LeaderboardStart.TopScores, count, collection, timeSpan, OnDownloadingFinished);
        } else {
            GetNextPage(leaderboardScoreData, count);
        }
    }

    private void GetNextPage(LeaderboardScoreData data, int rows)
    {
        PlayGamesPlatform.Instance.LoadMoreScores(data.NextPageToken, rows, OnDownloadingFinished);
    }

    private void OnDownloadingFinished(LeaderboardScoreData data)
    {
        // An invalid result sets failed and keeps the earlier page and counter, so the same page
        // can be requested again.
        if (data.Valid) {
			//will contain the userNames who's metadata is coutanied in scores.
            List<string> userNames = new List<string>(leaderboard.range.count);
			//where we store all the scores datat
            DownloadedScores = new List<Score>(leaderboard.range.count);

            // The local user's entry is built only once, from the first valid response that carries it.
            if (LocalUserScore == null && data.PlayerScore != null) {
				//the local score of our user
                LocalUserScore = new Score();
				//creating the rank score object and extracting the informations from da dwoload score
                PlayGamesScore tempScore = data.PlayerScore as PlayGamesScore;
                LocalUserScore.place = tempScore.rank;
                LocalUserScore.score = data.PlayerScore.formattedValue;
                LocalUserScore.name = Social.localUser.userName;
                LocalUserScore.image = Social.localUser.image;
                LocalUserScore.isLocalUser = true;

                try {
                    // A missing or non-numeric tag leaves rank at -1.
                    LocalUserScore.rank = int.Parse(tempScore.metaData);
                } catch (Exception) {
                }
            }
			
            //include the userId (we will not contain the usernames)
            foreach (IScore score in data.Scores) {
                userNames.Add(score.userID);
            }

            // Scores carry only IDs, so names and images come from a second, asynchronous lookup;
            // status stays inProgress until it returns.
            Social.LoadUsers(userNames.ToArray(), (users) => {                

                //run through computed scores.
                foreach (IScore score in data.Scores) {
					//Does users contain the username of the computed score?
					//we use the GooglePLay response categorie LoadUsers to download social user names from IDs.
                    IUserProfile user = users.FirstOrDefault(x => x.id == score.userID);

                    if (user != null) {

						//creating our leaderboard score object. And extracting data from downlaoded score.
                        PlayGamesScore tempScore = score as PlayGamesScore;
                        DownloadedScores.Add(new Score());
                        DownloadedScores.Last().score = score.formattedValue;
                        DownloadedScores.Last().place = score.rank;
                        DownloadedScores.Last().name = user.userName;
                        DownloadedScores.Last().image = user.image;
                        DownloadedScores.Last().isLocalUser = Social.localUser.id == score.userID;

                        if (tempScore != null) {
                            try {
                                DownloadedScores.Last().rank = int.Parse(tempScore.metaData);
                            } catch (Exception) {
                            }
                        }
                    } else {
                        // One unresolved user discards the whole page; the page token and counter
                        // are not advanced.
                        DownloadedScores = null;
                        status = Status.failed;
                        return;
                    }
                }

                // Saved only on success, so the next call continues after this page.
                leaderboardScoreData = data;
                downloadedScores += data.Scores.Length;
                status =  Status.succeeded;
                
            });
        } else {
            status = Status.failed;
        }
    }
}
