/*
 * A click steps the stored swipe sensitivity by changeValue within 0.1 to 0.35 and shows it as a
 * percentage of that range. The limits and current value are static and shared.
 */
using UnityEngine;

public class ChangeSwipeSensitivity : MonoBehaviour
{
    public UIText textToChange;
    private static float maxClamp = 0.35f;
    private static float minClamp = 0.1f;
    private static float currentValue = 0.4f;
    public float changeValue = 0.1f;
    private void Start()
    {
        currentValue = UserPreferences.SwipeSensitivity;
        // A stored 0.2 shows 40%. Start does not clamp, so a stored 0.4 shows 120% until the first
        // click.
        textToChange.text = Mathf.RoundToInt((currentValue - minClamp)/(maxClamp - minClamp) * 100) + "%";
    }

    void OnClick()
    {
        currentValue = Mathf.Clamp(currentValue + changeValue, minClamp, maxClamp);

        UserPreferences.SwipeSensitivity = currentValue;
        textToChange.text = Mathf.RoundToInt((currentValue - minClamp) / (maxClamp - minClamp) * 100) + "%";
    }
}
