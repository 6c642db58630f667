/*
 * Passes damage on to the Enemy on the same object, with Health reading and writing that enemy's
 * current HP.
 */
using UnityEngine;

public class EnemyTargetOtherEnemy : MortalGameObject
{
    /// <summary>
    /// Number of damage units that kill the enemy; the lower bound keeps the divisor below
    /// positive.
    /// </summary>
    [Range(0.01f, 1000f)]
    public float health = 1f;

    private Enemy enemy=null;
    
    public override float Health
    {
        get
        {
            return enemy.currentHp;
        }
        set
        {
            enemy.currentHp = value;
        }
    }

    public override bool TakeDamage(float value, Vector3 hitPosition)
    {
        if(enemy.alive)
        {
            // Damage is rescaled to the enemy's HP. Example: Hp 100 and health 2 turn a hit of 1
            // into 50.
            EnemyHitHelpers.HitEnemyLogic(enemy, value * (enemy.Hp / health), base.transform.position + Vector3.up, false);
            Health = enemy.currentHp;
        }
        
        return true;
    }

    // Use this for initialization
    void Start ()
    {
        enemy = GetComponent<Enemy>();
        Health = enemy.Hp;
	}
}
