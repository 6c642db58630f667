/// <summary>
/// A powerup gear item with one float multiplier field, defaulting to 2.
/// </summary>
public class AwesomeAmmoItem : PowerupItem
{
	public float multiplier = 2f;
}
