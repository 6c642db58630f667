/*
 * Switches every listed GameObject active whenever this component is enabled.
 */
using UnityEngine;

public class ActivateOnEnable : MonoBehaviour
{

    public GameObject[] objects;
    void OnEnable()
    {
        foreach (var o in objects)
            o.SetActive(true);
    }
}
