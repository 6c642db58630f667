/*
 * On click, sends a Facebook invite and logs an analytics event tagged "FACEBOOK" when the
 * callback runs, whatever its result.
 */
using Facebook.Unity;
using UnityEngine;

public class FacebookInviteFriend : MonoBehaviour
{
    void OnClick()
    {
        FacebookManager.Instance.InviteFriend((IAppInviteResult result) =>
        {
            Evt<string>.Dispatch("GameAnalytics.InvitesSent", "FACEBOOK");
        });
    }
}
