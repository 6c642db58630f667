/*
 * Initializes every behaviour in the serialized array, in array order, on Awake, and tears each
 * one down in OnDestroy.
 */
using UnityEngine;
public class CustomMissionBehavioursManager : MonoBehaviour
{

    [SerializeField]
    private CustomMissionBehaviour[] _CustomMissionBehaviours;



    public void Awake()
    {       
        foreach (CustomMissionBehaviour c in _CustomMissionBehaviours)
        {
            c.InitializeBehaviour();
        }
    }

    public void OnDestroy()
    {
        foreach (CustomMissionBehaviour c in _CustomMissionBehaviours)
        {
            c.DestroyBehaviour();
        }
    }

}
