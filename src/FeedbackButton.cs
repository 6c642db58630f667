using DeltaDNA;
using UnityEngine;

public class FeedbackButton : MonoBehaviour
{
	private void OnClick()
	{
		var emailTo = "feedback@support.example";
		var subject = MyEscapeURL("Major G.U.N. Reloaded Feedback");
		var body = MyEscapeURL("OS: " + SystemInfo.operatingSystem + "\nDevice: " + SystemInfo.deviceModel + "\nVersion: " + CurrentBundleVersion.version + "\nBuild: " + DDebug.GetBuildDate() + "\nUser: " + DDNA.Instance.UserID + 
			"\nDbUser: " + FirebaseManager.Instance.UserId);

		Application.OpenURL("mailto:" + emailTo + "?subject=" + subject + "&body=" + body);
	}

	/// <summary>
	/// EscapeURL encodes spaces as '+', which mail clients show literally in mailto links, so '+'
	/// is replaced with %20.
	/// </summary>
	private string MyEscapeURL (string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}
}
