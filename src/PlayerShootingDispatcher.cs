/*
 * Forwards each locally fired shot to the multiplayer match as a package carrying only the ray's
 * origin and direction, replacing the stored package every time.
 */
using UnityEngine;

public class PlayerShootingDispatcher : MonoBehaviour, IShootingNotifier
{
	private PlayerShootPackage _package;

	private MultiplayerMatch _multiplayerMatchInstance;

	public void Awake()
	{
		_multiplayerMatchInstance = MultiplayerMatch.Instance;
	}

	public void NotifyShotFired(Ray shot)
	{
		_package = new PlayerShootPackage();
		_package.bulletOrigin = shot.origin;
		_package.bulletDirection = shot.direction;
		_multiplayerMatchInstance.SendDataPackage(_package, false);
	}
}
