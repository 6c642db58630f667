/*
 * Opens the configured url when the object receives OnClick.
 */
using UnityEngine;

public class OpenUrlButton : MonoBehaviour
{
    public string url;

    void OnClick()
    {
        Application.OpenURL(url);
    }
}
