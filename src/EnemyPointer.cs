/*
 * Holds an Enemy reference and a parent bone name.
 */
using UnityEngine;

public class EnemyPointer : MonoBehaviour
{
	public Enemy enemyPointer;
	public string parentBoneName;
}
