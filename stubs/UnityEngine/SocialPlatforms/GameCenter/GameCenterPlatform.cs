// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.GameCenter): Game Center's own switches; on this host (Android) they only keep the value set.
namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform : Local
    {
        internal static bool showCompletionBanner;

        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
            showCompletionBanner = value;
        }
    }
}
