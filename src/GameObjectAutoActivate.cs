/*
 * On Awake, sets Target's active state to Active, skipping an unset Target.
 */
using UnityEngine;

public class GameObjectAutoActivate : MonoBehaviour
{
    public GameObject Target;
    public bool Active = true;

    void Awake()
    {
        if (Target != null)
        {
            Target.SetActive(Active);
        }
    }
}
