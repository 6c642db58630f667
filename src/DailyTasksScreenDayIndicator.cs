/*
 * Shows one of three panels on a day marker, chosen by the state it is given.
 */
using UnityEngine;

public class DailyTasksScreenDayIndicator : MonoBehaviour
{
	public enum State
	{
		inactive,
		active,
		completed
	}

	public GameObject activePanel;

	public GameObject inactivePanel;

	public GameObject completedPanel;

	public void SetState(State state)
	{
		// All three panels are hidden first, so each call leaves exactly one of them visible.
		activePanel.SetActive(false);
		inactivePanel.SetActive(false);
		completedPanel.SetActive(false);
		if (state == State.active)
		{
			activePanel.SetActive(true);
		}
		else if (state == State.inactive)
		{
			completedPanel.SetActive(true);
		}
		else
		{
			inactivePanel.SetActive(true);
		}
	}
}
