/*
 * Kills the first living enemy the knife trigger touches by applying a very large damage value
 * through EnemyHitHelpers, then ignores further contacts until the object is re-enabled.
 */
using UnityEngine;

public class KnifeCollider : MonoBehaviour
{
	private const float damage = 10000;
	
	private bool enemyKilled = false;
	
	void OnEnable()
	{
		// Re-arms the knife each time the object is enabled.
		enemyKilled = false;
	}
	
	public void OnTriggerEnter(Collider collider)
	{
		if (!enemyKilled)
		{
			EnemyPointer pointer = collider.GetComponent<EnemyPointer>();
			if (pointer != null)
			{
				Enemy enemy = pointer.enemyPointer;
				if (enemy != null && enemy.alive)
				{
					EnemyHitHelpers.HitEnemyLogic(enemy, damage, enemy.transform.position + Vector3.up, false);
					enemyKilled = true;
					if (enemy.type == Enemy.Type.enemy) {
						Evt.Dispatch("KnifeCollider.knifeKill");
					}
				}
			}			
		}
	}
}
