/*
 * A powerup gear item with a restore fraction, defaulting to 0.5.
 */
using UnityEngine;

public class MedikitItem : PowerupItem
{
	public float restorePercent = 0.5f;
}
