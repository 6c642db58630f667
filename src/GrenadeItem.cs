/// <summary>
/// A powerup gear item with one float multiplier field, defaulting to 2.
/// </summary>
public class GrenadeItem : PowerupItem
{
	public float multiplier = 2f;
}
