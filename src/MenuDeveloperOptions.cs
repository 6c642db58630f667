using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Developer options layer, shows skill level 
/// of the user.
/// </summary>
public class MenuDeveloperOptions : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently awoken instance.
    /// </summary>
    public static MenuDeveloperOptions Instance;

    public UILabel skillLabel;

    void Awake()
    {
        Instance = this;
    }

    public void Toggle()
    {
        // Flips the first child's visibility and refreshes the skill text on each call.
        transform.GetChild(0).gameObject.SetActive(!transform.GetChild(0).gameObject.activeSelf);
        skillLabel.text = "SKILL LEVEL: " + Autobalance.PlayerSkill;
    }
}
