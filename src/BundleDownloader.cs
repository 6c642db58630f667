/*
 * A download button for a mission set's bundles: one click starts
 * BundleDownloadManager.PreloadWorld and the next cancels it. The label switches between the
 * localized download and cancel texts. SetBundleDownloader must be called first, because the set
 * and finish callback it stores are used without checks.
 */
using UnityEngine;

public class BundleDownloader : MonoBehaviour
{
    // Assets
    public UILabel buttonLabel;
    
    //Instance
    public static BundleDownloader Instance;

    //Local Behaviours

    private System.Action onFinishedDownload;
    private ChallengeMissionSet currentSet;
    private bool downloadStarted = false;

    void Awake()
    {
        this.buttonLabel.text = this.GetLabelText("download");
        // The most recently awakened downloader becomes Instance.
        Instance = this;
    }

    public void SetBundleDownloader(ChallengeMissionSet set, System.Action onFinished)
    {
        this.currentSet = set;
        this.onFinishedDownload = onFinished;
    }

    private void OnClick()
    {
        if (this.downloadStarted)
        {
            this.CancelDownload();
        }
        else
        {
            this.StartDownload();
        }
    }

    private void StartDownload()
    {
        // The screen is kept awake during the download. The setting is restored in
        // OnDownloadFinished and in CancelDownload.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // OnDownloadFinished is passed as the completion callback and runs when the world preload
        // coroutine finishes.
        BundleDownloadManager.Instance.PreloadWorld(this.currentSet, OnDownloadFinished);
        DownloadProgressBar.ShowDownloader = true;
        this.buttonLabel.text = this.GetLabelText("confirmationcancel");
        this.downloadStarted = true;
    }

    private void OnDownloadFinished()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        this.downloadStarted = false;
        // This throws if SetBundleDownloader was never called, since the callback is invoked
        // without a null check.
        this.onFinishedDownload();
    }

    public void CancelDownload()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        BundleDownloadManager.Instance.CancelPreloading();
        DownloadProgressBar.ShowDownloader = false;
        this.buttonLabel.text = this.GetLabelText("download");
        this.downloadStarted = false;
    }

    private string GetLabelText(string key)
    {
        return Localization.Get(key);
    }
}
