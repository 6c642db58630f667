/*
 * Fades the zoom button sprite in only when the current weapon offers aim mode with equal minimum
 * and maximum zoom FOV, and fades it out otherwise. On enable a coroutine waits for the player
 * weapon to initialize, then sets the opacity once. Later weapon-switch events set it again. A
 * click toggles the weapon's zoom mode, but only when aim mode is available and the camera allows
 * shooting.
 */
using UnityEngine;
using System.Collections;
using UnityHelpers;

public class SwitchZoomButton : MonoBehaviour 
{
	public UISprite sprite;

	private CameraController _cameraController;
	private PlayerManager _playerManager;
	private Coroutine _determineZoomingCoroutine;
	private Action _alphaAnim;

	private bool _clickDelay = false;
	private float _targetOpacity;
	private float _opacity = 1f;

	void Start()
	{
		// Paired with the Unregister in OnDestroy; otherwise the static registry would keep
		// calling this destroyed component.
		Evt<string>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);

		_playerManager = UnityHelpers.MonoSingleton<PlayerManager>.instance;
		_cameraController = _playerManager.CameraControllerOwner.GetComponent<CameraController>();
	}

	void OnDestroy()
	{
		if(_alphaAnim != null)
			_alphaAnim.Abort();

		Evt<string>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
	}

	public void OnEnable()
	{
		// Restarted on every enable and stopped on disable, so the check runs again each time the
		// button reappears.
		_determineZoomingCoroutine = StartCoroutine(DetermineZooming());
	}

	public void OnDisable()
	{
		if(_determineZoomingCoroutine != null)
		{
			StopCoroutine(_determineZoomingCoroutine);
		}
	}
	
	IEnumerator DetermineZooming()
	{
		while(_playerManager == null ||
				_playerManager.playerWeapon == null ||
				!_playerManager.playerWeapon.Initialized)
		{
			// Checks once per frame until the weapon reports Initialized.
			yield return new WaitForEndOfFrame();
		}
		
		SetButtonAlpha(0f);
	}
	
	bool isAimModeAvailable()
	{
		if(_playerManager.playerWeapon == null)
			return false;

		// Aim mode counts only when both zoom FOV limits are equal.
		if(_playerManager.playerWeapon.CurrentWeapon.aimModeAvailable &&
		   _playerManager.playerWeapon.CurrentWeapon.zoomFovMin == _playerManager.playerWeapon.CurrentWeapon.ZoomFovMax)
		   return true;

		return false;
	}

	void OnWeaponSwitch(string weaponKey)
	{
		SetButtonAlpha(0.3f);
	}

	void SetButtonAlpha(float duration)
	{
		_targetOpacity = isAimModeAvailable() ? 1 : 0;

		// _opacity holds the last target set (starting at 1), so a repeat request for the same
		// target does not restart the fade; a switch between two weapons without aim mode returns
		// here.
		if(Mathf.Approximately(_opacity, _targetOpacity))
			return;

		_opacity = _targetOpacity;

		// A running fade is aborted before a new one starts, so two fades never act on the sprite
		// at once.
		if(_alphaAnim != null)
			_alphaAnim.Abort();

		_alphaAnim = new UnityHelpers.FadeUISpriteTo(_targetOpacity, 0.3f);
		_alphaAnim.Start(sprite.gameObject);
	}

	void OnClick()
	{
		if(isAimModeAvailable())
		{
			// Clicks do nothing while the camera has shooting disabled.
			if(!_cameraController.playerShootingEnabled)
			    return;
            _playerManager.playerWeapon.SetZoomMode(!_playerManager.playerWeapon.IsInZoomMode);
		}
	}
}
