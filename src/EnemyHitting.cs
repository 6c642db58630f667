/*
 * Runs an enemy's melee attack as a timed state machine that Update advances. StartHitting leaves
 * idle; each attack picks a random variant, deals its damage in equal parts at the variant's hit
 * delays, then waits out the animation. After hitsBeforeBreak attacks it may taunt and pauses for
 * breakDuration before attacking again. Damage goes to the EnemyShooting opponent if that
 * component exists, otherwise to the player.
 */
using UnityEngine;
using System;
using UnityHelpers;

[Serializable]
public class EnemyAttackVariant
{
	public float animationLength;
	/// <summary>
	/// Seconds before each hit; from the second hit on they count from the previous hit, since
	/// stateTimer is reset after every hit.
	/// </summary>
	public float[] hitDelays; // Use a non-empty array.
	public AudioClip[] audioClips;
}

[Serializable]
public class EnemyTauntVariant
{
	/// <summary>
	/// Compared against Random.value, so 0 never taunts on a chance roll.
	/// </summary>
	public float tauntChance;
	public float animationDuration;
	public AudioClip audioClip;
}

[RequireComponent(typeof(Enemy))]
public class EnemyHitting : MonoBehaviour
{
	public EnemyAttackVariant[] attackVariants;
	public EnemyTauntVariant[] tauntVariants;
	public float damage;
	/// <summary>
	/// Attacks played before a break; 1 or less gives a break after every attack.
	/// </summary>
	public int hitsBeforeBreak;
	public float breakDuration;

	private AudioSource audioSource;
	private AnimationStateController anim;
	private Enemy enemy;
	private EnemyShooting enemyShooting;
	/// <summary>
	/// Sum of each variant's hitDelays, filled once in Start.
	/// </summary>
	private float[] hitDelaysDuration;
	private int currentAttackVariant;
	private int currentTauntVariant;
	private int currentHitAnimation;
	private int currentHitInVariant;
	private State state;

	enum State {
		idle,
		attack,
		waitForImpact,
		waitForAttackAnimationFinish,
		waitForTauntAnimationFinish
	}
	private float stateTimer;

	public int CurrentAttackVariant {
		get { return currentAttackVariant; }
		set {
			currentAttackVariant = value;
			// Out-of-range values, including negatives, become a random valid index.
			if (currentAttackVariant < 0 || currentAttackVariant >= attackVariants.Length) {
				currentAttackVariant = UnityEngine.Random.Range(0, attackVariants.Length);
			}
		}
	}
	public float CurrentTauntVariantAnimDuration {
		get { return tauntVariants[currentTauntVariant].animationDuration; }
	}
	public bool HasTauntAnimation {
		get {
			return tauntVariants != null && tauntVariants.Length > 0;
		}
	}

	void Start()
	{
		audioSource = gameObject.SafeComponent<AudioSource>();
		enemy = gameObject.GetComponent<Enemy>();
		enemyShooting = GetComponent<EnemyShooting>();
		anim = enemy.GetComponent<AnimationStateController>();
		currentAttackVariant = currentTauntVariant = 0;
		hitDelaysDuration = new float[attackVariants.Length];
		state = State.idle;
		for (int i = 0; i < attackVariants.Length; i++) {
			for (int j = 0; j < attackVariants[i].hitDelays.Length; j++) {
				hitDelaysDuration[i] += attackVariants[i].hitDelays[j];
			}
		}
	
		if (tauntVariants != null) {
			// Taunts begin at a random variant, then cycle in order in PlayTauntAnimation.
			currentTauntVariant = UnityEngine.Random.Range(0, tauntVariants.Length);
		}
	}

	void PlayTauntSound(EnemyTauntVariant tauntVariant)
	{
		if (tauntVariant.audioClip == null) {
			return;
		}
		audioSource.clip = tauntVariant.audioClip;
		audioSource.Play();
	}

	// Normal hit sound
	void PlayHitSound(EnemyAttackVariant hitVariant, int hitIndex)
	{
		if (hitVariant.audioClips == null || (hitVariant.audioClips != null && hitVariant.audioClips.Length < 1)) {
			return;
		}
		// Different sound for each hit in a variant
		if (hitVariant.audioClips.Length > hitIndex) {
			audioSource.clip = hitVariant.audioClips[hitIndex];
		} else {
			audioSource.clip = hitVariant.audioClips[UnityEngine.Random.Range(0, hitVariant.audioClips.Length)];
		}
		audioSource.Play();
	}

	void Update()
	{
		// A dead enemy keeps its animation variant at 0 and stops attacking.
		if (!enemy.alive) {
			anim.stateVariant = 0;
			return;
		}
		if (attackVariants == null || attackVariants.Length == 0 || enemy.IsPaused || state == State.idle) {
			return;
		}
		stateTimer += Time.deltaTime;
		switch (state) {
		case State.attack:
			Attack();
			break;
		case State.waitForImpact:
			WaitForImpact();
			break;
		case State.waitForAttackAnimationFinish:
			WaitForAttackAnimationFinish();
			break;
		case State.waitForTauntAnimationFinish:
			WaitForTauntAnimationFinish();
			break;
		}
	}

	void Attack()
	{
		anim.stateAction = "meele";
		currentAttackVariant = UnityEngine.Random.Range(0, attackVariants.Length);
		anim.stateVariant = currentAttackVariant;
		state = State.waitForImpact;
	}

	void WaitForImpact()
	{
		// Hit
		if (stateTimer > attackVariants[currentAttackVariant].hitDelays[currentHitInVariant]) {
			// Total damage is split evenly over the hits: damage 30, modifier 1 and two hit delays
			// give 15 per hit.
			float damageFinal = damage * enemy.DamageModifier / attackVariants[currentAttackVariant].hitDelays.Length;
			PlayHitSound(attackVariants[currentAttackVariant], currentHitInVariant);
			if (enemyShooting != null) {
				enemyShooting.Oponent.TakeDamage(damageFinal, transform.position);
			} else {
				PlayerManager.instance.playerHealth.TakeDamage(damageFinal, transform.position);
			}

			currentHitInVariant++;
			stateTimer = 0;
			if (currentHitInVariant >= attackVariants[currentAttackVariant].hitDelays.Length) {
				currentHitInVariant = 0;
				state = State.waitForAttackAnimationFinish;
			}
		}
	}

	void WaitForAttackAnimationFinish()
	{
		// The timer was reset at the last hit, so this waits the rest of the animation:
		// animationLength 1.0 with delays 0.2 and 0.3 waits a further 0.5 seconds.
		if (stateTimer > attackVariants[currentAttackVariant].animationLength -
			hitDelaysDuration[currentAttackVariant]) {
			stateTimer = 0;
			currentHitAnimation++;
			if (currentHitAnimation < hitsBeforeBreak) {
				state = State.attack;
			} else {
				currentHitAnimation = 0;
				PlayTauntAnimation();
				state = State.waitForTauntAnimationFinish;
			}
		}
	}

	void WaitForTauntAnimationFinish()
	{
		if (stateTimer > breakDuration) {
			state = State.attack;
			stateTimer = 0;
		}
	}
	
	public void PlayTauntAnimation(bool randomChance = true)
	{
		// With randomChance false the taunt plays whenever variants exist.
		if (HasTauntAnimation && (!randomChance || tauntVariants[currentTauntVariant].tauntChance > UnityEngine.Random.value)) {
			anim.stateAction = "taunt";
			anim.stateVariant = currentTauntVariant;
			PlayTauntSound(tauntVariants[currentTauntVariant]);
			currentTauntVariant++;
			if (currentTauntVariant >= tauntVariants.Length) {
				currentTauntVariant = 0;
			}
		} else {
			// A failed roll clears the action, so the break passes without a taunt.
			anim.stateAction = " ";
			anim.stateVariant = 0;
		}
	}

	public void StartHitting()
	{
		// No method here returns the state to idle.
		state = State.attack;
	}
}
