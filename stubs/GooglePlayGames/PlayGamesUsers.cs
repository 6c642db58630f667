// Stand-in for Google Play Games plugin (GooglePlayGames): the player profile, the local user, scores, achievements and leaderboards as Social objects.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesUserProfile : IUserProfile
    {
        internal PlayGamesUserProfile(string displayName, string playerId)
        {
            userName = displayName;
            id = playerId;
        }

        public string userName { get; private set; }
        public string id { get; private set; }
        /// <summary>No avatar is downloaded here.</summary>
        public Texture2D image
        {
            get { return null; }
        }
    }

    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        private readonly PlayGamesPlatform platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform, string displayName, string playerId) : base(displayName, playerId)
        {
            this.platform = platform;
        }

        public bool authenticated
        {
            get { return platform.IsAuthenticated(); }
        }

        public void Authenticate(Action<bool> callback)
        {
            platform.Authenticate(callback, false);
        }

        /// <summary>The service keeps no statistics for this player yet: the call succeeds and every value is unset.</summary>
        public void GetStats(Action<CommonStatusCodes, PlayerStats> callback)
        {
            if (callback == null)
                return;
            if (!authenticated)
            {
                callback(CommonStatusCodes.SignInRequired, new PlayerStats());
                return;
            }
            callback(CommonStatusCodes.Success, new PlayerStats { Valid = true });
        }
    }

    public class PlayGamesScore : IScore
    {
        internal PlayGamesScore(string leaderboardId, string playerId, long value, int rank, string metadata, string formattedValue)
        {
            leaderboardID = leaderboardId;
            userID = playerId;
            this.value = value;
            this.rank = rank;
            metaData = metadata;
            this.formattedValue = formattedValue;
        }

        public string leaderboardID { get; set; }
        public long value { get; set; }
        public string formattedValue { get; private set; }
        public string userID { get; private set; }
        /// <summary>1 for the best score; 0 when the player has no score on the board.</summary>
        public int rank { get; private set; }
        /// <summary>The tag sent with the score.</summary>
        public string metaData { get; private set; }
    }

    public class PlayGamesAchievement : IAchievement
    {
        internal PlayGamesAchievement(string id, double percentCompleted, int currentSteps)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
            this.currentSteps = currentSteps;
        }

        public string id { get; set; }
        public double percentCompleted { get; set; }
        /// <summary>Steps added through IncrementAchievement, up to the total the console defines.</summary>
        public int currentSteps { get; private set; }

        public bool completed
        {
            get { return percentCompleted >= 100.0; }
        }
    }

    public class PlayGamesLeaderboard : ILeaderboard
    {
        internal PlayGamesLeaderboard(string id)
        {
            this.id = id;
            range = new UnityEngine.SocialPlatforms.Range(1, 10);
            userScope = UserScope.Global;
            timeScope = TimeScope.AllTime;
        }

        public string id { get; set; }
        public UserScope userScope { get; set; }
        public UnityEngine.SocialPlatforms.Range range { get; set; }
        public TimeScope timeScope { get; set; }
    }
}
