/*
 * Maps each Leaderboards value to a Play Games leaderboard ID and a localization key, both stored
 * in a custom attribute and read back through reflection. PostLeaderboardScore reports a score to
 * that ID only when SocialManager reports a signed-in user.
 */
using GooglePlayGames;
using System;
using System.ComponentModel;
using System.Reflection;
using UnityEngine;

public static class LeaderboardManager
{
    //regular
    private const string leaderboardLifetimeKills = "LEADERBOARD_ID_LIFETIME_KILLS";
    private const string leaderboardLifetimeHeadshots = "LEADERBOARD_ID_LIFETIME_HEADSHOTS";

    public enum Leaderboards
    {
        /// <summary>
        /// The first argument becomes the attribute's Description (the leaderboard ID); the second
        /// is a localization key.
        /// </summary>
        [LeaderboardDescription("LEADERBOARD_ID_LIFETIME_KILLS", "leaderboardLifetimeKills")]
        lifetimeKills,

        [LeaderboardDescription("LEADERBOARD_ID_LIFETIME_HEADSHOTS", "leaderboardLifetimeHeadshots")]
        lifetimeHeadshots,
    }

    public class LeaderboardDescriptionAttribute : DescriptionAttribute
    {
        public string localizedName;

        public LeaderboardDescriptionAttribute(string id, string localizedName)
        {
            this.DescriptionValue = id;
            this.localizedName = localizedName;
        }
    }

    /// <summary>
    /// Looks up the enum field by name and reads its first LeaderboardDescription attribute, so
    /// every enum member needs one or the index throws.
    /// </summary>
    public static string GetLeaderboardId(Leaderboards value)
    {
        FieldInfo fi = value.GetType().GetField(value.ToString());
        LeaderboardDescriptionAttribute[] attributes = (LeaderboardDescriptionAttribute[])fi.GetCustomAttributes(typeof(LeaderboardDescriptionAttribute), false);
        return attributes[0].Description;
    }

    public static string GetLeaderboardLocalizedName(Leaderboards value)
    {
        FieldInfo fi = value.GetType().GetField(value.ToString());
        LeaderboardDescriptionAttribute[] attributes = (LeaderboardDescriptionAttribute[])fi.GetCustomAttributes(typeof(LeaderboardDescriptionAttribute), false);
        return Localization.Get(attributes[0].localizedName, true);
    }

    private static Action<bool> cou;

    public static void PostLeaderboardScore(Leaderboards leaderboard, int score)
    {
        if (SocialManager.IsSignedIn) {
            // The score tag is the user's rank plus one, e.g. UserRank 0 sends "1";
            // LeaderboardScoresDownloader parses this tag back into Score.rank. The result
            // callback ignores success.
            PlayGamesPlatform.Instance.ReportScore(score, GetLeaderboardId(leaderboard), (UserPreferences.UserRank + 1).ToString(), (success) => { });
        }
    }
}
