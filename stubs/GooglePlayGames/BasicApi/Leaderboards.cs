// Stand-in for Google Play Games plugin (GooglePlayGames.BasicApi): leaderboard query options, the page of scores handed back and the page token.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2
    }

    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }

    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

    public enum ScorePageDirection
    {
        Forward = 1,
        Backward = 2
    }

    public class ScorePageToken
    {
        /// <summary>
        /// Here the token records the page position as a plain row offset and a direction, whereas
        /// the plugin's token wraps an object from its native client.
        /// </summary>
        internal ScorePageToken(string leaderboardId, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan,
            ScorePageDirection direction, int offset)
        {
            LeaderboardId = leaderboardId;
            Collection = collection;
            TimeSpan = timeSpan;
            Direction = direction;
            Offset = offset;
        }

        public string LeaderboardId { get; private set; }
        public LeaderboardCollection Collection { get; private set; }
        public LeaderboardTimeSpan TimeSpan { get; private set; }
        public ScorePageDirection Direction { get; private set; }

        /// <summary>Forward: index of the first row of the page; backward: index just after its last row.</summary>
        internal int Offset { get; private set; }
    }

    public class LeaderboardScoreData
    {
        internal LeaderboardScoreData(string leaderboardId, ResponseStatus status)
        {
            Id = leaderboardId;
            Status = status;
            Scores = new IScore[0];
        }

        public string Id { get; internal set; }
        public ResponseStatus Status { get; internal set; }
        public ulong ApproximateCount { get; internal set; }
        public string Title { get; internal set; }
        public IScore PlayerScore { get; internal set; }
        public IScore[] Scores { get; internal set; }
        public ScorePageToken NextPageToken { get; internal set; }
        public ScorePageToken PrevPageToken { get; internal set; }

        public bool Valid
        {
            get { return Status == ResponseStatus.Success || Status == ResponseStatus.SuccessWithStale; }
        }

        public override string ToString()
        {
            return "[LeaderboardScoreData: Id=" + Id + ", Status=" + Status + ", Scores=" + Scores.Length + "]";
        }
    }
}
