// Stand-in for Google Play Games plugin (GooglePlayGames.PlayGamesPlatform): a local player signs in (with a server auth code when the configuration asks for one); scores and achievements are kept (in the player's file under PLAYGAMES_DATA_DIR when set), events for the run; real-time matchmaking finds no opponent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
    /// <summary>Callbacks are called before the call returns.</summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        /// <summary>Not the plugin's API: the service console's data that the host gives, each incremental
        /// achievement's total steps by id.</summary>
        public static readonly Dictionary<string, int> ConsoleTotalSteps = new Dictionary<string, int>();

        /// <summary>Not the plugin's API: the service console's data that the host gives, each achievement's
        /// title, achieved and unachieved description by id.</summary>
        public static readonly Dictionary<string, string[]> ConsoleTexts = new Dictionary<string, string[]>();

        private readonly SocialRecords records;
        private readonly PlayGamesLocalUser user;
        private readonly PlayGamesClientConfiguration config;
        private bool authenticated;

        private PlayGamesPlatform(PlayGamesClientConfiguration config)
        {
            this.config = config;
            user = new PlayGamesLocalUser(this, Local.PlayerName, Local.PlayerId);
            string dir = Environment.GetEnvironmentVariable("PLAYGAMES_DATA_DIR");
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            records = new SocialRecords(string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, user.id + ".json"));
            RealTime = new NoOpponentRealTimeClient(this);
            Events = new LocalEventsClient();
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform(new PlayGamesClientConfiguration());
                return instance;
            }
        }

        /// <summary>Sets the configuration; once the platform exists, the call is ignored.</summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (instance == null)
                instance = new PlayGamesPlatform(configuration);
        }

        /// <summary>Makes this the platform behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public IRealTimeMultiplayerClient RealTime { get; private set; }

        public IEventsClient Events { get; private set; }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public bool IsAuthenticated()
        {
            return authenticated;
        }

        /// <summary>Signs the local player in, silently or not, and reports success.</summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            authenticated = true;
            if (callback != null)
                callback(true);
        }

        /// <summary>The one-time code a game server (here Firebase Auth) exchanges for the player: null unless signed in with a
        /// configuration that asks for it. The code carries the player id after its prefix, as the service's exchange returns it.</summary>
        public string GetServerAuthCode()
        {
            return authenticated && config.IsRequestingAuthCode ? "4/" + user.id : null;
        }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        public void Authenticate(ILocalUser unused, Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
        {
            var found = new List<IUserProfile>();
            if (authenticated && userIds != null)
                foreach (var id in userIds)
                    if (id == user.id)
                        found.Add(user);
            if (callback != null)
                callback(found.ToArray());
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (authenticated)
                records.ReportProgress(achievementID, progress);
            Done(callback, authenticated);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            int total;
            ConsoleTotalSteps.TryGetValue(achievementID, out total);
            if (authenticated)
                records.Increment(achievementID, steps, total);
            Done(callback, authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = new List<IAchievement>();
            if (authenticated)
                foreach (var a in records.Achievements())
                    list.Add(new PlayGamesAchievement(a.id, a.percent, a.steps));
            if (callback != null)
                callback(list.ToArray());
        }

        /// <summary>Descriptions exist for the achievements the player has touched, with the texts the
        /// service's console holds (empty for an id it has none for).</summary>
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            var list = new List<IAchievementDescription>();
            if (authenticated)
                foreach (var a in records.Achievements())
                {
                    string[] texts;
                    if (!ConsoleTexts.TryGetValue(a.id, out texts))
                        texts = new[] { string.Empty, string.Empty, string.Empty };
                    list.Add(new AchievementDescription(a.id, texts[0], texts[1], texts[2]));
                }
            if (callback != null)
                callback(list.ToArray());
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            ReportScore(score, board, null, callback);
        }

        /// <summary>The board keeps the player's best score (and the tag sent with it).</summary>
        public void ReportScore(long score, string board, string metadata, Action<bool> callback)
        {
            if (authenticated)
                records.ReportScore(board, user.id, score, metadata);
            Done(callback, authenticated);
        }

        public void LoadScores(string leaderboardId, Action<IScore[]> callback)
        {
            LoadScores(leaderboardId, LeaderboardStart.PlayerCentered, 25, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime,
                data => { if (callback != null) callback(data.Scores); });
        }

        /// <summary>Pages through the scores kept, best first. Every span and collection holds them all:
        /// the local player is the only one.</summary>
        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection,
            LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            int from = 0;
            if (start == LeaderboardStart.PlayerCentered)
            {
                int index = records.Ranked(leaderboardId).FindIndex(e => e.userId == user.id);
                from = Math.Max(0, index - rowCount / 2);
            }
            Page(new ScorePageToken(leaderboardId, collection, timeSpan, ScorePageDirection.Forward, from), rowCount, callback);
        }

        public void LoadMoreScores(ScorePageToken token, int rowCount, Action<LeaderboardScoreData> callback)
        {
            if (token == null)
            {
                if (callback != null)
                    callback(new LeaderboardScoreData(null, ResponseStatus.InternalError));
                return;
            }
            Page(token, rowCount, callback);
        }

        public ILeaderboard CreateLeaderboard()
        {
            return new PlayGamesLeaderboard(null);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("PlayGames: ShowAchievementsUI (no platform UI here)");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("PlayGames: ShowLeaderboardUI (no platform UI here)");
        }

        private void Page(ScorePageToken token, int rowCount, Action<LeaderboardScoreData> callback)
        {
            if (callback == null)
                return;
            string board = token.LeaderboardId;
            if (!authenticated)
            {
                callback(new LeaderboardScoreData(board, ResponseStatus.NotAuthorized));
                return;
            }
            var ranked = records.Ranked(board);
            int count = Math.Max(0, rowCount);
            int from = token.Direction == ScorePageDirection.Forward ? token.Offset : token.Offset - count;
            from = Math.Max(0, Math.Min(from, ranked.Count));
            int to = Math.Min(ranked.Count, from + count);

            var data = new LeaderboardScoreData(board, ResponseStatus.Success);
            data.ApproximateCount = (ulong)ranked.Count;
            var scores = new List<IScore>();
            for (int i = from; i < to; i++)
                scores.Add(ToScore(board, ranked[i], i + 1));
            data.Scores = scores.ToArray();

            int own = ranked.FindIndex(e => e.userId == user.id);
            data.PlayerScore = own >= 0 ? ToScore(board, ranked[own], own + 1) : new PlayGamesScore(board, user.id, 0, 0, string.Empty, string.Empty);
            data.NextPageToken = new ScorePageToken(board, token.Collection, token.TimeSpan, ScorePageDirection.Forward, to);
            data.PrevPageToken = new ScorePageToken(board, token.Collection, token.TimeSpan, ScorePageDirection.Backward, from);
            callback(data);
        }

        private static PlayGamesScore ToScore(string board, SocialRecords.ScoreEntry e, int rank)
        {
            return new PlayGamesScore(board, e.userId, e.value, rank, e.metadata ?? string.Empty, e.value.ToString(CultureInfo.InvariantCulture));
        }

        private static void Done(Action<bool> callback, bool success)
        {
            if (callback != null)
                callback(success);
        }
    }
}
