/*
 * Compares the active scene's name with a given name after lower-casing both, so "Menu" matches
 * "menu".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityHelpers
{
    public class SceneHelpers : MonoBehaviour
    {
        public static bool IsCurrentScene(string sceneName)
        {
            return SceneManager.GetActiveScene().name.ToLower() == sceneName.ToLower();
        }
    }
}
