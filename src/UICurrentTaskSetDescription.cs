/*
 * Finds the task UI widgets when the object wakes: a description label, a progress slider and a
 * score label, looked up among the children of this object's parent.
 */
using UnityEngine;
using UnityHelpers;

public class UICurrentTaskSetDescription : MonoBehaviour
{
    private UILabel label;
    private UISlider slider;
    private UILabel score;

    void Awake()
    {
        label = GetComponent<UILabel>();
        // A UILabel on this object takes priority; the child named "label" is only a fallback.
        if (label == null)
        {
            GameObject labelObj = GameObjectExtensions.FindGameObjectWithNameInChilds( transform.parent.gameObject, "label");
            if (labelObj != null)
            {
                label = labelObj.GetComponent<UILabel>();
            }
        }

        // Needs a parent transform; any widget that is not found stays null.
        GameObject sliderObj = GameObjectExtensions.FindGameObjectWithNameInChilds(transform.parent.gameObject, "progresBar");
        if (sliderObj != null)
        {
            slider = sliderObj.GetComponent<UISlider>();
        }

        GameObject scoreObj = GameObjectExtensions.FindGameObjectWithNameInChilds(transform.parent.gameObject, "score");
        if ( scoreObj != null )
        {
            score = scoreObj.GetComponent<UILabel>();
        }
    }
}
