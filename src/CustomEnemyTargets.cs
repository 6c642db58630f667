/*
 * Exposes the scene's serialized enemy targets, each a mortal object with an aim point, through a
 * static list that Awake points at this component's own list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomEnemyTargets : MonoBehaviour
{
    [System.Serializable]
    public class CustomEnemyTarget
    {
        public MortalGameObject target;
        public Transform aimPosition;
    }

    public static List<CustomEnemyTarget> targets = new List<CustomEnemyTarget>();
    public List<CustomEnemyTarget> levelTargets;

    void Awake()
    {
        targets = levelTargets;
    }
}
