/*
 * Base component with virtual Health, Armour and TakeDamage; the base TakeDamage only returns
 * true.
 */
using UnityEngine;
using Galnovia;

public class MortalGameObject : MonoBehaviour
{
	public virtual float Health { get; set; }

	public virtual float Armour { get; set; }

	public virtual bool TakeDamage(float value, Vector3 hitPosition) {
		return true;
	}
}
