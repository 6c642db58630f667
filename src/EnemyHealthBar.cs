using System.Linq;

using UnityEngine;

using LitJson;

/// <summary> EnemyHealthBar. </summary>
public class EnemyHealthBar : MonoBehaviour
{
	/// <summary> The HP bar smoothing transition time. </summary>
	private const float smoothTime = 0.1f;
	/// <summary>
	/// How many seconds we wait from the point an enemy is out of the player's
	/// view until we hide their health bar.
	/// </summary>
	private const float hideDelay = 0.3f;
	/// <summary> Hide delay used after an enemy's death. </summary>
	private const float hideAfterDeathDelay = 0.05f;
	/// <summary> The UI slider. </summary>
	public UISlider slider;
	public Camera gameCamera;
	public Camera uiCamera;
	public AimingUpgradeSet crosshair;
	public UILabel enemyNameLabel;
	/// <summary> The UI widget. Automatically set in Awake. </summary>
	private UIWidget widget;
	/// <summary> The animator. Automatically set in Awake. </summary>
	private Animator animator;
	private int showAnimHash = Animator.StringToHash("Show");
	private int damageTakeAnimHash = Animator.StringToHash("DamageTaken");

	/// <summary> Gets the enemy. </summary>
	/// <value> The enemy. </value>
	public Enemy Enemy { get { return enemy; } }

	private Enemy enemy;

	/// <summary> The current health. </summary>
	private float currentHealth;
	/// <summary> The target health of the enemy. </summary>
	private float targetHealth;
	/// <summary> Used internally by SmoothDamp. </summary>
	private float healthBarSpeed;
	/// <summary> Internal countdown until hiding the enemy health bar. </summary>
	private float hideDelayCountdown;
	/// <summary> Whether to not show when not visible. </summary>
	private bool dontHide;

	/// <summary> Awake is called when the script instance is being loaded. </summary>
	private void Awake()
	{
		animator = GetComponent<Animator>();
		widget = GetComponent<UIWidget>();
	}

	/// <summary> Refreshes the health bar. Called by HealthBarManager every frame. </summary>
	/// <param name="manager"> The manager. </param>
	public void Refresh(EnemyHealthBarManager manager)
	{
		// The countdown runs down every frame, even with no enemy assigned, so a fresh assignment
		// can start already below zero.
		hideDelayCountdown -= Time.deltaTime;
		if (enemy != null) {
			// A deactivated enemy frees the bar at once, with no fade or final refresh.
			if (!enemy.gameObject.activeSelf) {
				enemy = null;
				return;
			}
			if (enemy.currentHp > 0) {
				var screenPosition = gameCamera.WorldToScreenPoint(enemy.transform.position + enemy.healthBarPositionOffset);
				// A depth of 1 or less means the point is behind or too close to the camera, so
				// the projection is not used as visible.
				bool screenPointPositive = screenPosition.z > 1;
				// Depth 2 puts the bar on a fixed plane in front of the UI camera.
				transform.position = uiCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 2));
				// A crosshair target always shows; otherwise the bar shows only when in front of
				// the camera and dontHide is set.
				if (screenPointPositive && dontHide || crosshair.TargetedEnemy == enemy) {
					// If the enemy is visible, reset the countdown.
					hideDelayCountdown = hideDelay;
					// The first condition -- always show.
					animator.SetBool(showAnimHash, true);
				}
				else if (hideDelayCountdown < 0) { // Otherwise, hide after the delay time
					animator.SetBool(showAnimHash, false);
				}
				if (HealthHasChanged) {
					// Each hit shortens the remaining show time to hideAfterDeathDelay, so a bar
					// kept up only by the countdown fades soon after damage.
					hideDelayCountdown = hideAfterDeathDelay;
					targetHealth = enemy.currentHp;
					animator.SetTrigger(damageTakeAnimHash);
				}
				// The fill is currentHp / Hp, so 30 of 120 HP eases toward 0.25 over about
				// smoothTime.
				slider.value = Mathf.SmoothDamp(slider.value, enemy.currentHp / enemy.Hp, ref healthBarSpeed, smoothTime);
				gameObject.SetActive(true);
			}
			else {
				if (HealthHasChanged) {
					targetHealth = enemy.currentHp;
					animator.SetTrigger(damageTakeAnimHash);
				}
				// Easing toward -0.1 instead of 0 lets the fill reach empty in finite time, since
				// SmoothDamp only nears its target.
				slider.value = Mathf.SmoothDamp(slider.value, -0.1f, ref healthBarSpeed, smoothTime);
				if (hideDelayCountdown < 0) {
					animator.SetBool(showAnimHash, false);
					// Clearing the enemy here hands the bar to the empty branch below, which fades
					// it out and frees it for reuse.
					enemy = null;
				}
			}
		} else {
			slider.value = Mathf.SmoothDamp(slider.value, -0.1f, ref healthBarSpeed, smoothTime);
			// The alpha threshold reuses hideAfterDeathDelay as a number; the bar deactivates only
			// once the hide animation has faded it almost out.
			if (widget.alpha < hideAfterDeathDelay) {
				gameObject.SetActive(false);
			} else {
				animator.SetBool(showAnimHash, false);
			}
		}
	}

	/// <summary> Assigns the enemy. </summary>
	/// <param name="enemy">    The enemy. </param>
	/// <param name="dontHide"> whether this health bar should show up even when not visible. </param>
	public void AssignEnemy(Enemy enemy, bool dontHide)
	{
		// Dead enemies never get a bar, so a bar is not bound to someone who is already dead.
		if (!enemy.alive)
			return;
		this.enemy = enemy;
		this.dontHide = dontHide;
		if (string.IsNullOrEmpty(enemy.customHealthBarName))
			enemyNameLabel.text = EnemyNameRandomizer.NextRandomName;
		else
			enemyNameLabel.text = enemy.customHealthBarName;

		// Persistent boss HP is shared across Enemy instances, so the bar starts from the stored
		// value, not full.
		if (enemy.persistentBossHp) {
			currentHealth = Enemy.currentBossHp;
			targetHealth = Enemy.currentBossHp;
			slider.value = Enemy.currentBossHp / enemy.Hp;
		} else {
			currentHealth = enemy.Hp;
			targetHealth = enemy.currentHp;
			slider.value = 1;
		}
	}

	/// <summary> Queries if we should play the health bar animation. </summary>
	/// <value>
	/// true if we should play the health bar animation; otherwise, false.
	/// </value>
	private bool HealthHasChanged {
		get {
			// Changes of 0.5 HP or less do not count as a hit, which keeps float noise from
			// retriggering the damage animation.
			return Mathf.Abs(targetHealth - enemy.currentHp) > 0.5f;
		}
	}
}
