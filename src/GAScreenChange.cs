/*
 * When clicked, copies this component's screenName into every GAScreenChange listed in
 * overrideThisName; a null or empty list leaves all of them unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class GAScreenChange : MonoBehaviour
{
    public string screenName = "newScreenName";
    public List<GAScreenChange> overrideThisName;

    public void OnClick()
    {
        if (this.overrideThisName != null && this.overrideThisName.Count > 0)
        {
            foreach (GAScreenChange screenToChange in this.overrideThisName)
            {
                screenToChange.screenName = this.screenName;
            }
        }
    }
}
