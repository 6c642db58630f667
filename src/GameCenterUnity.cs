using UnityEngine;

/// <summary>
/// The game's view of Apple Game Center's friends. Game Center only exists on Apple devices, so on
/// Android the friends are never ready; elsewhere they are ready once the local player is signed
/// in to the platform's social service.
/// </summary>
public static class GameCenterUnity
{
    public static bool AreFriendsReady()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return false;
        }
        return Social.localUser != null && Social.localUser.authenticated;
    }
}
