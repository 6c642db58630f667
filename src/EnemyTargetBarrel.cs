/*
 * Any hit, whatever its damage value, starts the attached ObjectExplosion and is reported as
 * taken.
 */
using UnityEngine;

public class EnemyTargetBarrel : MortalGameObject 
{
    private ObjectExplosion objectExplosion;

    public override bool TakeDamage(float value, Vector3 hitPosition)
    {
        objectExplosion.StartExplosion();

        return true;
    }
    
    private void Start()
    {
        objectExplosion = GetComponent<ObjectExplosion>();
    }
}
