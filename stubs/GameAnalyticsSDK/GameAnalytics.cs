// Stand-in for the GameAnalytics Unity SDK (namespace GameAnalyticsSDK): the namespace the game imports; src calls none of its members.
namespace GameAnalyticsSDK
{
    /// <summary>
    /// MainMenuLogic and MissionSuccessPopup import this namespace but call nothing in it (their
    /// "GameAnalytics" is the game's own class, which a global-namespace name takes first). Sends nothing.
    /// </summary>
    public static class GameAnalytics
    {
    }
}
