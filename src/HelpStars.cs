/*
 * Clicking adds one star to the star bonus box.
 */
using UnityEngine;

public class HelpStars : MonoBehaviour {
    void OnClick() {
        StarBonusManager.AddStarInBox(1);
    }
}
