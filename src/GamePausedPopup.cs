/*
 * Pause popup that fills its title and description from the current mission each time it is
 * enabled. It reports open and close to analytics through paired events.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePausedPopup : AbstractPopup
{
	public UIText contentTitle;
	public UIText description;
	public GameObject mainPanel;
	
	protected void OnEnable()
	{
		UpdateContent();
		
		Evt<string>.Dispatch("GameAnalytics.NewPopup", "ingamePause");
	}

	protected void OnDisable()
	{
		Evt<string>.Dispatch("GameAnalytics.PopupClosed", "ingamePause");
	}

	public virtual void Show()
	{
		// Activation is skipped when the base popup refuses to show.
		if (!base.Show(false))
		{
			return;
		}
		
		gameObject.SetActive(true);

		OnIntroFinish();
	}

	public override void Hide()
	{
		gameObject.SetActive(false);

		OnOutroFinish();
	}

	// <summary>
	// Update the content of the popup.
	// </summary>

	protected virtual void UpdateContent()
	{
		ChallengeMission currentMission = ChallengeBalance.instance.currentMission;

		if (currentMission == null)
		{
			// OnEnable calls this method, so enabling the popup with no current mission throws.
			throw new System.Exception("Current Mission must not be null!");
		}
		
		contentTitle.text = currentMission.LocalizedName;
		description.text = currentMission.LocalizedDescription;
	}
}
