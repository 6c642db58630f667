/*
 * Moves the four arms of a crosshair outward as Recoil or Movement rises, scaled by the current
 * weapon's accuracy, and tints them according to what is under the aim. Start places the arms,
 * then reads weapon parameters at once or waits for the weapon-initialized event; only after that
 * does Update adjust the arms each frame while Movement decays. Weapon switches reread the
 * parameters, and sniper rifles hide the crosshair.
 */
using UnityEngine;

public class AimingUpgradeSet : MonoBehaviour
{
	/// <summary>
	/// Each value indexes its own curve and the larger result sets the spread; Recoil is never
	/// reduced here.
	/// </summary>
	public float Recoil;
	public float Movement;

	public AnimationCurve sightSizeCurve;
	public AnimationCurve movementSightSizeCurve;

	/// <summary>
	/// Units per second: at 0.012, a Movement of 0.06 reaches zero in 5 seconds.
	/// </summary>
	public float MovementDecrease = 0.012f;

	public GameObject left;
	public GameObject right;
	public GameObject top;
	public GameObject down;

	/// <summary>
	/// Rebuilt in Start in top, right, down, left order, replacing any Inspector value.
	/// </summary>
	public UISprite[] aimSprites;

	public EnemyHealthBarManager enemyHealthBars, allyHealthBars;

	private PlayerWeapon _playerWeapon;
	/// <summary>
	/// Multiplies every arm position, so a larger value spreads the crosshair wider at any recoil.
	/// </summary>
	private float _currWeaponAccuracy = -1f;
	private bool _alert;

	private float _minSize;
	private float _maxSizeIncrease;

	private Enemy _targetedEnemy;
	/// <summary>
	/// Keeps Update idle until weapon parameters have been read, since AdjustCrosshair needs them.
	/// </summary>
	private bool _update;

	/// <summary>
	/// _minSize is still zero here, so the arms start at the centre until SetWeaponParams runs.
	/// </summary>
	private void Start()
	{
		left.transform.localPosition = new Vector3(-_minSize, 0.0f, 0.0f);
		right.transform.localPosition = new Vector3(_minSize, 0.0f, 0.0f);
		top.transform.localPosition = new Vector3(0.0f, _minSize, 0.0f);
		down.transform.localPosition = new Vector3(0.0f, -_minSize, 0.0f);

		aimSprites = new UISprite[4];
		aimSprites[0] = top.GetComponent<UISprite>();
		aimSprites[1] = right.GetComponent<UISprite>();
		aimSprites[2] = down.GetComponent<UISprite>();
		aimSprites[3] = left.GetComponent<UISprite>();

		_playerWeapon = UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon;

		if (_playerWeapon == null)
		{
			DDebug.LogError("Cant get accuracy for curr weapon because PlayerWeapon is null", LogTags.defaultTag);
		}
		else
		{
			// The handler unregisters itself, so parameters are read once when the weapon becomes
			// ready.
			if (!_playerWeapon.Initialized)
			{
				EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
			}
			else
			{
				SetWeaponParams();
				_update = true;
			}
		}

		EvtBase<EvtDelegate<string>>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
	}

	public void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
		EvtBase<EvtDelegate<string>>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
	}

	private void OnPlayerWeaponInitialized()
	{
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
		SetWeaponParams();
		_update = true;
	}

	private void OnWeaponSwitch(string weaponKey)
	{
		SetWeaponParams();
	}

	private void SetWeaponParams()
	{
		// AdjustCrosshair runs immediately so the arms match the new weapon even when Recoil and
		// Movement are zero and Update would skip it.
		Show(_playerWeapon.CurrentWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE);
		_currWeaponAccuracy = _playerWeapon.CurrentWeapon.Accuracy;
		_minSize = _playerWeapon.CurrentWeapon.recoilParameters.sightMinSize;
		_maxSizeIncrease = _playerWeapon.CurrentWeapon.recoilParameters.sightMaxSizeIncrease;
		AdjustCrosshair();
	}

	void Update()
	{
		if (_update)
		{
			// With both at zero the arms keep their last computed spread.
			if (Recoil > 0.0f || Movement > 0.0f)
			{
				AdjustCrosshair();	
			}

			if (Movement > 0.0f)
			{
				Movement -= MovementDecrease * Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Each arm sits at (_minSize + val * _maxSizeIncrease) * accuracy from centre; for example 10,
	/// 20, 0.5 and 1.2 give (10 + 10) * 1.2 = 24, negated for left and down.
	/// </summary>
	private void AdjustCrosshair()
	{
		float val = Mathf.Max(sightSizeCurve.Evaluate(Recoil), movementSightSizeCurve.Evaluate(Movement));

		left.transform.localPosition = new Vector3(-_minSize - val * _maxSizeIncrease, 0.0f, 0.0f) * _currWeaponAccuracy;
		right.transform.localPosition = new Vector3(_minSize + val * _maxSizeIncrease, 0.0f, 0.0f) * _currWeaponAccuracy;
		top.transform.localPosition = new Vector3(0.0f, _minSize + val * _maxSizeIncrease, 0.0f) * _currWeaponAccuracy;
		down.transform.localPosition = new Vector3(0.0f, -_minSize - val * _maxSizeIncrease, 0.0f) * _currWeaponAccuracy;
	}

	/// <summary>
	/// Changes alpha only; colours are left to Alert.
	/// </summary>
	public void Show( bool show = true )
	{
		float alpha = show ? 1 : 0;
		for ( int i = 0; i < aimSprites.Length; i++ )
		{
			aimSprites[ i ].alpha = alpha;
		}
	}

	public Enemy TargetedEnemy
	{
		get
		{
			return _targetedEnemy;
		}
		set
		{
			// lock aim before initalization or in sniper: if the player pressed zoom only
			if ( _playerWeapon == null ||
			     !_playerWeapon.Initialized ||
			     ( _playerWeapon.CurrentWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE &&
			       !_playerWeapon.IsInZoomMode ) )
			{
				value = null;
			}
			_targetedEnemy = value;
			// Enemies get a red crosshair and an enemy health bar, allies a white one and an ally
			// health bar; other types and null only clear the alert.
			if ( _targetedEnemy != null )
			{
				if ( _targetedEnemy.type == Enemy.Type.enemy )
				{
					Alert = true;
					enemyHealthBars.AssignHealthBar( _targetedEnemy, false );
				}
				else if ( _targetedEnemy.type == Enemy.Type.ally )
				{
					Alert = false;
					allyHealthBars.AssignHealthBar( _targetedEnemy, false );
				}
				else
				{
					Alert = false;
				}
			}
			else
			{
				Alert = false;
			}
		}
	}

	public bool Alert
	{
		get
		{
			return _alert;
		}
		// The flag is always stored, but colours change only with an initialized weapon; sniper
		// rifles get transparent white so the arms stay hidden.
		private set
		{	
			_alert = value;
			if ( _playerWeapon != null && _playerWeapon.Initialized )
			{
				if ( _playerWeapon.CurrentWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE )
				{
					if ( _alert )
					{
						for ( int i = 0; i < aimSprites.Length; i++ )
						{
							aimSprites[ i ].color = Color.red;
						}
					}
					else
					{
						for ( int i = 0; i < aimSprites.Length; i++ )
						{
							aimSprites[ i ].color = Color.white;
						}
					}
				}
				else
				{
					for ( int i = 0; i < 4; i++ )
					{
						aimSprites[ i ].color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
					}
				}
			}
		}
	}
}
