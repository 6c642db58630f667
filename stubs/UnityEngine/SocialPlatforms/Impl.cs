// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.Impl): plain value objects behind the social interfaces.
using System;

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public UserProfile(string name, string id)
        {
            userName = name;
            this.id = id;
        }

        public string userName { get; protected set; }
        public string id { get; protected set; }
        /// <summary>No picture is downloaded here, so there is none.</summary>
        public Texture2D image { get; protected set; }
    }

    /// <summary>
    /// Only authentication is kept here. Unity's local user also has a friends list and an underage
    /// flag.
    /// </summary>
    public class LocalUser : UserProfile, ILocalUser
    {
        private readonly ISocialPlatform platform;

        internal LocalUser(ISocialPlatform platform, string name, string id) : base(name, id)
        {
            this.platform = platform;
        }

        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            platform.Authenticate(this, callback);
        }
    }

    public class Achievement : IAchievement
    {
        public Achievement(string id, double percentCompleted)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
        }

        public string id { get; set; }
        public double percentCompleted { get; set; }

        public bool completed
        {
            get { return percentCompleted >= 100.0; }
        }
    }

    public class AchievementDescription : IAchievementDescription
    {
        public AchievementDescription(string id, string title, string achievedDescription, string unachievedDescription)
        {
            this.id = id;
            this.title = title;
            this.achievedDescription = achievedDescription;
            this.unachievedDescription = unachievedDescription;
        }

        public string id { get; set; }
        public string title { get; private set; }
        public string achievedDescription { get; private set; }
        public string unachievedDescription { get; private set; }
    }

    public class Score : IScore
    {
        public Score(string leaderboardID, long value, string userID, int rank, string formattedValue)
        {
            this.leaderboardID = leaderboardID;
            this.value = value;
            this.userID = userID;
            this.rank = rank;
            this.formattedValue = formattedValue;
        }

        public string leaderboardID { get; set; }
        public long value { get; set; }
        public string formattedValue { get; private set; }
        public string userID { get; private set; }
        public int rank { get; private set; }
    }

    /// <summary>
    /// Holds only the query settings here. Unity's Leaderboard can also load its scores and exposes
    /// them, along with the local user's score, a title and a loading state.
    /// </summary>
    public class Leaderboard : ILeaderboard
    {
        public Leaderboard()
        {
            id = "Invalid";
            range = new Range(1, 10);
            userScope = UserScope.Global;
            timeScope = TimeScope.AllTime;
        }

        public string id { get; set; }
        public UserScope userScope { get; set; }
        public Range range { get; set; }
        public TimeScope timeScope { get; set; }
    }
}
