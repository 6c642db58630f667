/*
 * At Start, if a challenge set is current and its world matches, sets the target active or
 * inactive according to enable, or sets this object when no target is given; otherwise nothing
 * changes.
 */
using UnityEngine;
using UnityHelpers;

public class EnableOnWorld : MonoBehaviour
{

	public GameObject target;

	public ChallengeMissionSet.World world;

	public bool enable = true;

	private void Start()
	{
		if (MonoSingleton<ChallengeBalance>.instance.currentSet != null && MonoSingleton<ChallengeBalance>.instance.currentSet.world == world)
		{
			if (target == null)
			{
				gameObject.SetActive(enable);
			}
			else
			{
				target.SetActive(enable);
			}
		}
	}
}
