/*
 * On click, opens the game's Facebook page through Application.OpenURL.
 */
using UnityEngine;

public class FacebookLike : MonoBehaviour
{
    void OnClick()
    {
        Application.OpenURL("https://www.facebook.com/ExampleGamePage/");
    }
}
