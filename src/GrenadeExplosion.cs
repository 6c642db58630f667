/*
 * Drives a timed grenade. StartCounting shows a whole-second countdown on an optional label and
 * plays tick sounds that speed up near the end. StartExplosion and Remove destroy the grenade
 * after a delay, while Cancel only stops its schedules. While alive, it either faces the previous
 * frame's position, easing in from its starting rotation over the first second, or faces target
 * plus targetOffset. The addedToWave flag keeps the wave's AddGrenade and RemoveGrenade calls
 * paired one to one.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;

public class GrenadeExplosion : MonoBehaviour
{

	public GameObject counterObject;
	public GameObject mesh;
	public GameObject explosion;
	public GameObject playerExplosion;
	public bool displayCounter = false;

	[HideInInspector]
	public float duration = 4f;

	public EnemyWave wave;

	public SoundAsset tickSound;
	[HideInInspector]
	public List<UnityHelpers.Sequence> scheduledExplode = new List<UnityHelpers.Sequence>();

	public Transform target;
	public Vector3 targetOffset;
	public float range = 10;
	public bool rotate = true;

	private float counter = 0;
	private Vector3 previousPos = Vector3.zero;
	public bool exploded = false;

	private float timer = 0f;
	Quaternion originalRotation;
	UnityHelpers.Sequence tick;
	UnityHelpers.Sequence tickSoundSequence;

	private bool addedToWave = false;

	private UILabel label;

	private Transform _cachedTransform;

	void Start()
	{  
		if (counterObject) {
			label = counterObject.GetComponent<UILabel>();
			// The label is kept but disabled when displayCounter is off, so RefreshText can still
			// write to it.
			if (!displayCounter && label) {
				label.enabled = false;
			}
		}
		RefreshText();
		originalRotation = transform.rotation;
		_cachedTransform = transform;
		EvtBase<EvtDelegate>.Register("CameraAnimations.OnLastEnemyKillCam", OnLastEnemyKillCam);
	}

	void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("CameraAnimations.OnLastEnemyKillCam", OnLastEnemyKillCam);
	}

	void OnLastEnemyKillCam()
	{
		Remove(false);
		UnityHelpers.ActionManager.AbortTarget(gameObject);
	}

	void Update()
	{
		if (UnityHelpers.MonoSingleton<PlayerManager>.instance.paused) return;
		// During the UberEpicBullet animation the grenade is removed without sound and the
		// component disabled, so this runs only once.
		if (UberEpicBullet.isAnimating) {
			OnLastEnemyKillCam();
			enabled = false;
			return;
		}
		if (!rotate && target == null) {
			// A previousPos of zero means no position has been recorded yet, so the first frame
			// only stores it.
			if (previousPos != Vector3.zero) {
				if (timer > 1f) {
					_cachedTransform.LookAt(previousPos);
				} else {
					_cachedTransform.LookAt(previousPos);
					Quaternion rotA = transform.rotation;
					// LookAt sets the full facing first, then the rotation is blended from
					// originalRotation by timer; at timer 0.5 it sits halfway between.
					_cachedTransform.rotation = Quaternion.Slerp(originalRotation, rotA, timer / 1f);
				}
				timer += Time.deltaTime;
			} 
			previousPos = _cachedTransform.position;
		} else if(target) {
			_cachedTransform.LookAt(target.position + targetOffset);
		} 
	}

	public void StartCounting()
	{
		counter = Mathf.CeilToInt(duration);
		// The first tick absorbs the fraction. Duration 3.5 gives counter 4 and a 0.5 s first
		// delay, and later ticks every second bring it to 3, 2 and 1 at 0.5, 1.5 and 2.5 s.
		float delayForFirstTick = duration - counter + 1;

		RefreshText();

		tick = new UnityHelpers.Sequence(new UnityHelpers.DelayTime(delayForFirstTick), new UnityHelpers.Call(StepCount));
		tick.Start(gameObject);

		if(tickSound)
		{
			tickSoundSequence = new UnityHelpers.Sequence(new UnityHelpers.DelayTime(delayForFirstTick + 0.1f), new UnityHelpers.Call(TickSoundCall));
			tickSoundSequence.Start(gameObject);
		}

		if(wave && !addedToWave) 
		{
			wave.AddGrenade();
			addedToWave = true;
		}
	}

	private void RefreshText()
	{
		if (counterObject && label) {
			label.text = counter.ToString();
		}
	}

	void StepCount()
	{
		counter --;
		// Rescheduling stops once counter reaches 1, so the label then stays at 1.
		if (counter > 1) {
			tick = new UnityHelpers.Sequence(new UnityHelpers.DelayTime(1), new UnityHelpers.Call(StepCount));
			tick.Start(gameObject);
		}
		RefreshText();
	}

	void TickSoundCall()
	{
		// Unity's overloaded == reports a destroyed component or object as null, so a sequence
		// that fires after destruction ends here.
		if(this == null || gameObject == null) 
		{
			DDebug.LogError("NULL in TickSoundCall. return from function", LogTags.defaultTag);
			return;
		}

		TickSound();

		// Tick gaps shrink as the counter falls: 1 s above 2, 0.5 s at 2, and 0.25 s at 1. Since
		// counter stays at 1, the 0.25 s ticks repeat until the sequence is aborted.
		if (counter > 2) {
			tickSoundSequence = new UnityHelpers.Sequence(new UnityHelpers.DelayTime(1f), new UnityHelpers.Call(TickSoundCall));
			tickSoundSequence.Start(gameObject);
		} else if (counter > 1) {
			tickSoundSequence = new UnityHelpers.Sequence(new UnityHelpers.DelayTime(0.5f), new UnityHelpers.Call(TickSoundCall));
			tickSoundSequence.Start(gameObject);
		} else if (counter > 0) {
			tickSoundSequence = new UnityHelpers.Sequence(new UnityHelpers.DelayTime(0.25f), new UnityHelpers.Call(TickSoundCall));
			tickSoundSequence.Start(gameObject);
		}

	}

	void TickSound()
	{
		if (tickSound) {
			var audioSource = gameObject.SafeComponent<AudioSource>();
			audioSource.PlayOneShot(tickSound.clip, tickSound.volume);
		}
	}

	public void StartExplosion()
	{
		if (!exploded) {
			exploded = true;
			gameObject.GetComponentInChildren<SphereCollider>().enabled = false;
			gameObject.GetComponent<AudioSource>().Play();
			explosion.SetActive(true);
			mesh.SetActive(false);

			if (wave && addedToWave) {
				wave.RemoveGrenade();
				addedToWave = false;
			}
			if (tickSoundSequence != null) {
				tickSoundSequence.Abort();
				tickSoundSequence = null;
			}

			// Destruction waits for the clip length plus 0.1 s so the sound can finish playing, or
			// 1 s when there is no clip.
			if (GetComponent<AudioSource>() != null && GetComponent<AudioSource>().clip != null) {
				Destroy(gameObject, GetComponent<AudioSource>().clip.length + 0.1f);
			} else {
				Destroy(gameObject, 1f);
			}
		}
	}

	public void Cancel()
	{
		// A null list marks the grenade as already cancelled or removed, so repeated calls do
		// nothing.
		if (scheduledExplode != null) {
			foreach (var seq in scheduledExplode) {
				seq.Abort();
			}
			scheduledExplode.Clear();
			scheduledExplode = null;
			if (counterObject) {
				Destroy(counterObject);
			}
			counterObject = null;
			if (tick != null) {
				tick.Abort();
				tick = null;
			}
			if (tickSoundSequence != null) {
				tickSoundSequence.Abort();
				tickSoundSequence = null;
			}

			if (wave && addedToWave) {
				wave.RemoveGrenade();
				addedToWave = false;
			}
		}
	}

	public void Remove(bool playSound)
	{
		if (scheduledExplode != null) {
			scheduledExplode.Clear();
			scheduledExplode = null;
		}
		gameObject.GetComponentInChildren<SphereCollider>().enabled = false;

		mesh.SetActive(false);

		if (wave && addedToWave) {
			wave.RemoveGrenade();
			addedToWave = false;
		}

		if (playSound) {
			gameObject.GetComponent<AudioSource>().Play();
		}

		if (tickSoundSequence != null) {
			tickSoundSequence.Abort();
			tickSoundSequence = null;
		}

		exploded = true;
		if (GetComponent<AudioSource>() != null && GetComponent<AudioSource>().clip != null) {
			Destroy(gameObject, GetComponent<AudioSource>().clip.length + 0.1f);
		} else {
			Destroy(gameObject, 1f);
		}
	}
}
