/*
 * Shows up to three mission stars and animates collected stars flying into a star box. SetStars
 * counts the stars a mission earned, toggles the three sprites, and saves the count in the
 * mission's StarsAnimated so later calls only refresh what is visible. Start launches
 * AnimateStars, which uses up StarBonusManager.StarsGathered one star at a time. It waits on the
 * manager's isTimeEnd flag and its box limit of 20, and starts a MoveStarToBox flight for each
 * star. The "MissionStarDisplay.ENABLED" event sets _isEnabled and _breakStarAnim together, which
 * blocks new stars and cuts running flights short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionStarDisplay : MonoBehaviour
{
	[SerializeField]
	private BriefingPanel briefingPanel;

	[SerializeField]
	private UISprite firstStar;

	[SerializeField]
	private UISprite secondStar;

	[SerializeField]
	private UISprite thirdStar;

	[SerializeField]
	private Transform starBox;

	[SerializeField]
	private ParticleSystem firstStarParticle;

	/// <summary>
	/// Starts true. When false, SetStars returns false without touching the sprites, and
	/// MoveStarToBox exits before spawning anything.
	/// </summary>
	private bool _isEnabled = true;

	private ChallengeMission missionPlayed;

	/// <summary>
	/// Transform of the UIRoot named "UI Root (3D)" found in Awake. It stays null if no such root
	/// exists, and then spawned stars are left unparented.
	/// </summary>
	private Transform _uiRoot;

	public static MissionStarDisplay Instance;

	/// <summary>
	/// Always the inverse of the last event value. When it is true, the flight loop in
	/// MoveStarToBox ends on its next frame.
	/// </summary>
	private bool _breakStarAnim;

	private void Awake()
	{
		MissionStarDisplay.Instance = this;
		// Searches every loaded UIRoot by name. FirstOrDefault gives null when none matches, which
		// the check below handles.
		UIRoot uIRoot = (from x in UnityEngine.Object.FindObjectsOfType<UIRoot>()
		where x.name == "UI Root (3D)"
		select x).FirstOrDefault();
		if (uIRoot != null)
		{
			this._uiRoot = uIRoot.transform;
		}
		this._breakStarAnim = false;
		EvtBase<EvtDelegate<bool>>.Register("MissionStarDisplay.ENABLED", new EvtDelegate<bool>(this.OnEnabledByEvent));
	}

	public void OnDestroy()
	{
		EvtBase<EvtDelegate<bool>>.Unregister("MissionStarDisplay.ENABLED", new EvtDelegate<bool>(this.OnEnabledByEvent));
	}

	private void OnEnabledByEvent(bool value)
	{
		this._isEnabled = value;
		this._breakStarAnim = !value;
	}

	private void Start()
	{
		this.CheckStarsToAnimate();
		// ClockStarBonus.Instance must already exist by Start. The counter is refreshed here and
		// again after each star lands.
		ClockStarBonus.Instance.UpdateStarCounter();
	}

	public void CheckStarsToAnimate()
	{
		base.StartCoroutine(this.AnimateStars());
	}

	/// <summary>
	/// Returns true only the first time stars are shown for a mission. For example, a mission with
	/// the complete and health stars and StarsAnimated 0 gives num 2: the first two sprites are
	/// shown, StarsAnimated becomes 2, and the call returns true. A later call finds StarsAnimated
	/// equal to num, applies the two-star visibility again, and returns false.
	/// </summary>
	public bool SetStars(ChallengeMission mission)
	{
		if (!this._isEnabled)
		{
			return false;
		}
		this.missionPlayed = mission;
		int num = 0;
		if (mission.HasStarComplete)
		{
			num++;
		}
		if (mission.HasStarHeadshots)
		{
			num++;
		}
		if (mission.HasStarHealth)
		{
			num++;
		}
		// StarsAnimated 0 means the stars were never shown for this mission. With num 0 it stays
		// 0, so the next call takes this branch again.
		if (mission.StarsAnimated == 0)
		{
			if (num <= 0)
			{
				this.firstStar.gameObject.SetActive(false);
				this.secondStar.gameObject.SetActive(false);
				this.thirdStar.gameObject.SetActive(false);
				return false;
			}
			if (num == 1)
			{
				this.firstStar.gameObject.SetActive(true);
				this.secondStar.gameObject.SetActive(false);
				this.thirdStar.gameObject.SetActive(false);
				mission.StarsAnimated = num;
				return true;
			}
			if (num == 2)
			{
				this.firstStar.gameObject.SetActive(true);
				this.secondStar.gameObject.SetActive(true);
				this.thirdStar.gameObject.SetActive(false);
				mission.StarsAnimated = num;
				return true;
			}
			this.firstStar.gameObject.SetActive(true);
			this.secondStar.gameObject.SetActive(true);
			this.thirdStar.gameObject.SetActive(true);
			mission.StarsAnimated = num;
			return true;
		}
		else
		{
			// The earned count changed and fewer than 3 were recorded. Mostly only the stored
			// count is updated and the sprites are left alone. Going from 1 to 2 also hides the
			// third star.
			if (mission.StarsAnimated < 3 && mission.StarsAnimated != num)
			{
				if (mission.StarsAnimated == 1)
				{
					if (num == 2)
					{
						this.thirdStar.gameObject.SetActive(false);
						mission.StarsAnimated = num;
					}
					else if (num == 3)
					{
						mission.StarsAnimated = num;
					}
				}
				else if (mission.StarsAnimated == 2)
				{
					mission.StarsAnimated = num;
				}
			}
			else if (num <= 0)
			{
				// The count is unchanged, or 3 was already recorded. Visibility is applied from
				// num again, using the same mapping as the first showing.
				this.firstStar.gameObject.SetActive(false);
				this.secondStar.gameObject.SetActive(false);
				this.thirdStar.gameObject.SetActive(false);
			}
			else if (num == 1)
			{
				this.firstStar.gameObject.SetActive(true);
				this.secondStar.gameObject.SetActive(false);
				this.thirdStar.gameObject.SetActive(false);
			}
			else if (num == 2)
			{
				this.firstStar.gameObject.SetActive(true);
				this.secondStar.gameObject.SetActive(true);
				this.thirdStar.gameObject.SetActive(false);
			}
			else
			{
				this.firstStar.gameObject.SetActive(true);
				this.secondStar.gameObject.SetActive(true);
				this.thirdStar.gameObject.SetActive(true);
			}
			return false;
		}
	}

	private IEnumerator AnimateStars()
	{
		// Runs once per gathered star and decrements StarsGathered at the end of each pass. For
		// example, StarsGathered 3 launches three stars, spaced at least 0.3 s apart.
		while (StarBonusManager.StarsGathered > 0)
		{
			// Below the box limit of 20 it waits only for isTimeEnd. At 20 or more it first waits
			// for the box count to drop below 20, then for isTimeEnd, then an extra 0.3 s.
			if (StarBonusManager.starsInBox < 20)
			{
				while (!StarBonusManager.isTimeEnd)
				{
					yield return null;
				}

				if (StarBonusManager.isTimeEnd)
				{
					StarBonusManager.AddStarInBox(1);
					// Each flight runs as its own coroutine, so the 0.3 s wait below only staggers
					// the launches; it does not wait for a star to land.
					base.StartCoroutine(this.MoveStarToBox(this.firstStar));
					yield return new WaitForSeconds(0.3f);
				}
				else if (StarBonusManager.WithoutCounting)
				{
					StarBonusManager.StarsGathered = 0;
				}
			}
			else
			{
				while (StarBonusManager.starsInBox >= 20)
				{
					yield return null;
				}

				while (!StarBonusManager.isTimeEnd)
				{
					yield return null;
				}

				yield return new WaitForSeconds(0.3f);
				if (StarBonusManager.isTimeEnd)
				{
					StarBonusManager.AddStarInBox(1);
					base.StartCoroutine(this.MoveStarToBox(this.firstStar));
					yield return new WaitForSeconds(0.3f);
				}
				else if (StarBonusManager.WithoutCounting)
				{
					StarBonusManager.StarsGathered = 0;
				}
			}
			StarBonusManager.StarsGathered--;
		}
	}

	private IEnumerator MoveStarToBox(UISprite star)
	{
		if (!this._isEnabled)
		{
			yield break;
		}
		// A world-space offset of up to 0.1 on x and y, so copies spawned back to back do not sit
		// exactly on top of each other.
		Vector3 randomPosition = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), 0f);
		GameObject movedStar = UnityEngine.Object.Instantiate<GameObject>(star.gameObject, randomPosition, star.transform.rotation);
		GameObject particles = UnityEngine.Object.Instantiate<GameObject>(this.firstStarParticle.gameObject, randomPosition, Quaternion.identity);
		UISprite movedStarSprite = movedStar.GetComponent<UISprite>();
		if (this._uiRoot != null)
		{
			// SetParent keeps the world position by default, so the random spawn point survives
			// the reparenting.
			movedStar.transform.SetParent(this._uiRoot.transform);
			particles.transform.SetParent(this._uiRoot.transform);
		}
		movedStar.gameObject.SetActive(true);
		// Depth 20000 draws the copy above other widgets. It starts at scale 3 and grows toward 4
		// during the flight.
		movedStarSprite.depth = 20000;
		movedStarSprite.alpha = 0.6f;
		movedStar.transform.localScale = Vector3.one * 3f;
		particles.transform.localScale = Vector3.one;
		particles.GetComponent<ParticleSystem>().Play();
		yield return new WaitForSeconds(0.3f);
		// Distance is measured in 2D, so z is ignored. The flight ends once the star is within 0.1
		// units of the box.
		float distance = Vector2.Distance(movedStar.transform.position, this.starBox.position);
		while (distance > 0.1f)
		{
			if (this._breakStarAnim)
			{
				break;
			}
			// Exponential ease: each frame covers deltaTime*8 of the remaining gap, which is 8% at
			// 100 fps. Assigning the Vector2 result sets z to 0.
			movedStar.transform.position = Vector2.Lerp(movedStar.transform.position, this.starBox.position, Time.deltaTime * 8f);
			movedStar.transform.localScale = Vector3.Lerp(movedStar.transform.localScale, Vector3.one * 4f, Time.deltaTime * 16f);
			// Mathf.Lerp clamps t to 1, so while the star is 1 unit or more away, alpha jumps
			// straight to 0.3.
			movedStarSprite.alpha = Mathf.Lerp(movedStarSprite.alpha, 0.3f, distance);
			yield return null;
			distance = Vector2.Distance(movedStar.transform.position, this.starBox.position);
		}
		// Reached both on arrival and on a break. The particles are destroyed after a 1 s delay so
		// the burst can finish.
		UnityEngine.Object.Destroy(movedStar);
		UnityEngine.Object.Destroy(particles, 1f);
		ClockStarBonus.Instance.UpdateStarCounter();
		yield break;
	}

	/// <summary>
	/// Raises alpha from 0 in steps of 0.05, one per physics step, for about 21 steps.
	/// </summary>
	private IEnumerator FadeInStar(UISprite star)
	{
		float alpha = 0f;
		while (alpha <= 1f)
		{
			star.color = new Color(star.color.r, star.color.g, star.color.b, alpha);
			yield return new WaitForFixedUpdate();
			alpha += 0.05f;
		}
		yield break;
	}

	public struct Events
	{
		/// <summary>
		/// Matches the string that Awake and OnDestroy register and unregister.
		/// </summary>
		public const string ENABLED = "MissionStarDisplay.ENABLED";
	}
}
