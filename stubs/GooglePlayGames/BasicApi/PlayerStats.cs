// Stand-in for Google Play Games plugin (GooglePlayGames.BasicApi): player statistics; a value of -1 means the service has none.
namespace GooglePlayGames.BasicApi
{
    public class PlayerStats
    {
        private const float Unset = -1f;

        public PlayerStats()
        {
            NumberOfPurchases = (int)Unset;
            AvgSessonLength = Unset;
            DaysSinceLastPlayed = (int)Unset;
            NumberOfSessions = (int)Unset;
            SessPercentile = Unset;
            SpendPercentile = Unset;
            SpendProbability = Unset;
            ChurnProbability = Unset;
        }

        public bool Valid { get; set; }
        public int NumberOfPurchases { get; set; }
        public float AvgSessonLength { get; set; }
        public int DaysSinceLastPlayed { get; set; }
        public int NumberOfSessions { get; set; }
        public float SessPercentile { get; set; }
        public float SpendPercentile { get; set; }
        public float SpendProbability { get; set; }
        public float ChurnProbability { get; set; }

        public bool HasNumberOfPurchases() { return NumberOfPurchases != (int)Unset; }
        public bool HasAvgSessonLength() { return AvgSessonLength != Unset; }
        public bool HasDaysSinceLastPlayed() { return DaysSinceLastPlayed != (int)Unset; }
        public bool HasNumberOfSessions() { return NumberOfSessions != (int)Unset; }
        public bool HasSessPercentile() { return SessPercentile != Unset; }
        public bool HasSpendPercentile() { return SpendPercentile != Unset; }
        public bool HasChurnProbability() { return ChurnProbability != Unset; }
    }
}
