/*
 * Turns a card's State into animator flags and plays the card's impact sound at a random pitch.
 */
using UnityEngine;

public class DailyTasksScreenCard : MonoBehaviour
{
	public enum State
	{
		active,
		completed,
		claimed
	}

	private const float minAnimSpeed = 0.8f;
	private const float maxAnimSpeed = 1.5f;
	public GameObject inProgressPanel;
	public GameObject completedPanel;
	public GameObject claimedPanel;
	public UILabel taskName;
	public UISprite[] rewardIcons;
	public UILabel[] rewardAmountLabels;
	public UISprite progressBar;
	public AudioSource impactSound;
	public UIButtonDelegate goButton;
	public UIButtonDelegate claimButton;
	private Animator animator;
	private readonly int completedAnimHash = Animator.StringToHash("Completed");
	private readonly int claimedAnimHash = Animator.StringToHash("Claimed");
	private readonly int speedAnimHash = Animator.StringToHash("Speed");

	/// <summary>
	/// Completed is true for both completed and claimed, and Claimed only for claimed. The Animator
	/// is looked up on the first call. A random speed from 0.8 to 1.5 keeps cards that are set
	/// together from animating in step.
	/// </summary>
	public void SetState(State state)
	{
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		animator.SetFloat(speedAnimHash, Random.Range(minAnimSpeed, maxAnimSpeed));
		animator.SetBool(completedAnimHash, state == State.claimed || state == State.completed);
		animator.SetBool(claimedAnimHash, state == State.claimed);
	}

	public void PlayImpactSoundAnimEvent()
	{
		// Pitch varies between 0.8 and 1.2 on each play.
		impactSound.pitch = Random.Range(0.8f, 1.2f);
		impactSound.Play();
	}
}
