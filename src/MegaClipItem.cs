/*
 * A powerup gear item that adds no fields or behavior to PowerupItem.
 */
using UnityEngine;

public class MegaClipItem : PowerupItem
{
}
