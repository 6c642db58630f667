/*
 * Keeps the daily tasks entry button in step with DailyTaskManager. Each enable plays a 20-frame
 * fill animation, then the button polls every half second to update the progress ring, the
 * done/total label and the glow. When no task is left unclaimed and all tasks are completed, it
 * empties the ring, desaturates the icon and shows a countdown to local midnight. Two named events
 * turn glowing on or off and set the object's active state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DailyTasksScreenButton : MonoBehaviour
{
	public struct Events
	{
		public const string ENABLE_GLOWING = "DailyTasksScreenButton.ENABLE_GLOWING";

		public const string SET_ACTIVE = "DailyTasksScreenButton.SET_ACTIVE";
	}

	private const int saturated = 1;
	private const int desaturated = 0;
	public AlphaIntro timerPanel;
	public UILabel timer;
	public UILabel progressLabel;
	public UISprite progressSprite;
	public UISprite mainIcon;
	public PulsingGlow glow;
	private int saturationShaderProperty;
	private readonly Color saturatedColor = Color.white;
	private readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);
	/// <summary>
	/// -1 never matches a real fraction, so the first poll always updates the ring and the label.
	/// </summary>
	private float lastFrameProgress = -1f;
	private bool timerWasVisible = true;
	private bool _glowingEnabled = true;

	private void Awake()
	{
		saturationShaderProperty = Shader.PropertyToID("_Saturation");
		// Listeners are registered in Awake and removed in OnDestroy, so SET_ACTIVE still reaches
		// the object while it is inactive and can switch it back on.
		EvtBase<EvtDelegate<bool>>.Register("DailyTasksScreenButton.ENABLE_GLOWING", OnEnableGlowing);
		EvtBase<EvtDelegate<bool>>.Register("DailyTasksScreenButton.SET_ACTIVE", OnSetActive);
	}

	private void OnSetActive(bool value)
	{
		gameObject.SetActive(value);
	}

	private void OnEnableGlowing(bool value)
	{
		_glowingEnabled = value;
		// Turning glow off takes effect at once; turning it on waits for the next poll that finds
		// an unclaimed task.
		if (!_glowingEnabled)
		{
			glow.isGlowing = false;
		}
	}

	public void OnDestroy()
	{
		EvtBase<EvtDelegate<bool>>.Unregister("DailyTasksScreenButton.ENABLE_GLOWING", OnEnableGlowing);
		EvtBase<EvtDelegate<bool>>.Unregister("DailyTasksScreenButton.SET_ACTIVE", OnSetActive);
	}

	private void Start()
	{
	}

	private void OnEnable()
	{
		StartCoroutine(AnimateFillCircle());
	}

	/// <summary>
	/// Steps the ring from 0 toward the completed fraction over 20 frames, stopping at 19/20 of it.
	/// The first poll after that sets the exact value.
	/// </summary>
	private IEnumerator AnimateFillCircle()
	{
		float fillDestination = DailyTaskManager.Instance.TasksCompletedFraction;
		for (int i = 0; i < 20; i++)
		{
			yield return null;
			progressSprite.fillAmount = (float)i * fillDestination / 20f;
		}
		StartCoroutine(RefreshCoroutine());
	}

	private void RefreshButton()
	{
		DailyTaskManager instance = DailyTaskManager.Instance;
		float tasksCompletedFraction = instance.TasksCompletedFraction;
		if (!Mathf.Approximately(lastFrameProgress, tasksCompletedFraction))
		{
			List<DailyTask> currentTasks = DailyTaskManager.Instance.CurrentTasks;
			// The total shown is one less than the task count. With 5 tasks and 2 done the label
			// reads 2 / 4, and it goes blank once done reaches 4.
			int tasksTotal = instance.CurrentTasks.Count - 1;
			int tasksDone = Mathf.Min(instance.TasksCompleted, instance.CurrentTasks.Count - 1);
			progressSprite.fillAmount = tasksCompletedFraction;
			if (tasksDone != tasksTotal)
			{
				progressLabel.text = tasksDone + " / " + tasksTotal;
			}
			else
			{
				progressLabel.text = " ";
			}
			if (timerWasVisible)
			{
				timerPanel.Hide();
				timerWasVisible = false;
			}
		}
		// The icon is set to saturated on every poll and RefreshTimer desaturates it afterwards,
		// so the timer look wins whenever the timer applies.
		mainIcon.color = saturatedColor;
		mainIcon.material.SetFloat(saturationShaderProperty, saturated);
		if (instance.HasUnclaimedTask)
		{
			if (_glowingEnabled)
			{
				glow.isGlowing = true;
			}
		}
		else
		{
			glow.isGlowing = false;
			if (instance.HasCompletedAllTasks)
			{
				progressSprite.fillAmount = 0f;
				RefreshTimer();
			}
		}
		lastFrameProgress = tasksCompletedFraction;
	}

	/// <summary>
	/// Counts whole seconds to the next local midnight and shows hh:mm, or mm:ss in the last hour.
	/// At 10:20:00 there are 49200 seconds, shown as 13:40; at 23:30:15 there are 1785, shown as
	/// 29:45.
	/// </summary>
	private void RefreshTimer()
	{
		DateTime now = DateTime.Now;
		DateTime dateTime = now.AddDays(1.0);
		dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, now.Kind);
		int secondsLeft = (int)dateTime.Subtract(now).TotalSeconds;
		long hours = secondsLeft / 60 / 60;
		long minutes = secondsLeft / 60 - hours * 60;
		long seconds = secondsLeft - minutes * 60 - hours * 60 * 60;
		if (hours > 0)
		{
			timer.text = hours.ToString("00") + ":" + minutes.ToString("00");
		}
		else
		{
			timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
		}
		mainIcon.color = desaturatedColor;
		mainIcon.material.SetFloat(saturationShaderProperty, desaturated);
		timerWasVisible = true;
		timerPanel.gameObject.SetActive(true);
	}

	private IEnumerator RefreshCoroutine()
	{
		while (true)
		{
			RefreshButton();
			yield return new WaitForSeconds(0.5f);
		}
	}
}
