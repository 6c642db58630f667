/*
 * Outside the editor, and only while ShowDownloader is set, shows a progress bar during world,
 * scene or weapon preloading and feeds it the asset bundle download progress. The bar only moves
 * forward, and after a large jump it advances at most 0.01 per frame. When the bundle manager
 * reports a download error, a confirm popup is requested that stops world preloading and hides the
 * downloader. Confirming logs the error, sends an analytics event and cancels the download.
 */
using UnityEngine;
using UnityHelpers;

public class DownloadProgressBar : MonoBehaviour {

	public static bool ShowDownloader = false;
	public GameObject downloadProgressBar;
	public UIProgressBar progressBar;
	float downloadProgress;

	float lastProgress;

	bool popupShown;

	/// <summary>
	/// Holds the most recently awakened instance.
	/// </summary>
	public static DownloadProgressBar Instance = null;

	void Awake(){
		Instance = this;
	}

	void Update () 
	{
		if (!Application.isEditor) {
			if (ShowDownloader) {
				downloadProgress = AssetBundles.AssetBundleManager.CheckProgress ();
				if (BundleDownloadManager.Instance.PreloadingWorld || BundleDownloadManager.Instance.PreloadingScene || BundleDownloadManager.Instance.PreloadingWeapons) {
					if (!downloadProgressBar.activeSelf) {
						downloadProgressBar.SetActive (true);
					}	
					// A progress value of -1 or less is treated as 0.
					if(downloadProgress <= -1){
						downloadProgress = 0;
					}
					float request = downloadProgress;
					// A jump of more than 0.1 is stepped by 0.01 per frame: with the bar at 0.2
					// and 0.5 reported, it shows 0.21, while a report of 0.25 is shown at once.
					// Lower reports never move the bar back.
					if (request - lastProgress > 0.1f) {
						request = lastProgress + 0.01f;
					}
					if (request > lastProgress) {
						progressBar.value = request;
						lastProgress = progressBar.value;
					}
				} else {
					if (downloadProgressBar.activeSelf) {
						downloadProgressBar.SetActive (false);	
					}
					// Leaving preloading resets the bar, so the next preload starts from empty.
					lastProgress = 0f;
					progressBar.value = 0;
				}

				string bundleName;
				string error;
				if (AssetBundles.AssetBundleManager.GetDownloadErrors(out bundleName, out error) && !popupShown) {

					PopupLoader.PopupDelegate<ConfirmMonit> getMonitConfirmPopupHanlder = delegate(ConfirmMonit confirmMonit) {

						confirmMonit.onConfirmClick = delegate(GameObject go) {
							DDebug.Log("There was an error while downloading bundle "+bundleName+"("+error+")", LogTags.assetBundles);
							Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.ERROR, error);
							popupShown = false;
							AssetBundles.AssetBundleManager.CancelDownload();
						};

						BundleDownloadManager.Instance.PreloadingWorld = false;

						// popupShown stops further error checks from requesting another popup
						// until the user confirms.
						popupShown = true;

						confirmMonit.Show("Download error", "There was some errors while downloading content, please check your internet connection");
						ShowDownloader = false;

					};
					PopupLoader.Instance.GetPopup<ConfirmMonit>(getMonitConfirmPopupHanlder);
				}
			} else {
				if (downloadProgressBar.activeSelf) {
					downloadProgressBar.SetActive (false);	
				}
				lastProgress = 0f;
				progressBar.value = 0;
			}
		}
	}
}
