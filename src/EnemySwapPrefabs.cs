/*
 * Holds inspector-set prefab references, two EnemyCommandCustom references and five integer level
 * settings, each defaulting to 1. It has no behavior of its own.
 */
using UnityEngine;

public class EnemySwapPrefabs : MonoBehaviour {
	public GameObject grenadeReplaceEnemy;
	public GameObject bazookaReplaceEnemy;
	public GameObject helmetReplaceEnemy;
	public GameObject shieldReplaceEnemy;
	public EnemyCommandCustom shieldActionToReplace;
	public EnemyCommandCustom shieldActionAsReplacement;

	public int grenadeAllowedLevel = 1;
	public int bazookaAllowedLevel = 1;
	public int helmetAllowedLevel = 1;
	public int shieldAllowedLevel = 1;
	public int hostageAllowedLevel = 1;
}
