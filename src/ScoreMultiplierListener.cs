/*
 * Each time the object is enabled, writes the score multiplier, rounded to a whole number and
 * followed by "#", into the label if one is assigned.
 */
using UnityEngine;
using UnityHelpers;

public class ScoreMultiplierListener : MonoBehaviour 
{
    public UIText label;

    private void OnEnable() 
    {
        if (label != null)
        {
            int sc = Mathf.RoundToInt(PersistentDataAccessors.ScoreMultiplier());
            label.text = sc.ToString() + "#";
        }
    }
}
