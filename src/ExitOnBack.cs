/*
 * Quits the application when Escape, which Unity also reports for Android's back button, is
 * pressed.
 */
using UnityEngine;

public class ExitOnBack : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
