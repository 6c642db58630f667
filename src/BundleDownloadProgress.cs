/*
 * Drives a download progress bar and its fade overlay; Show and Hide both reset the bar to zero
 * before toggling the fade.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class BundleDownloadProgress : MonoBehaviour
{
    [SerializeField]
    private UIProgressBar progressBar;
    [SerializeField]
    private GameObject fade;

    public void UpdateProgress(float progress)
    {
        progressBar.value = progress;
    }

    public void Show()
    {
        progressBar.value = 0;
        fade.SetActive(true);
    }

    public void Hide()
    {
        progressBar.value = 0;
        fade.SetActive(false);
    }
}
