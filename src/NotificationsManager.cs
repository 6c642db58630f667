/*
 * Schedules and cancels local notifications through an Android Java plugin. Every scheduled
 * notification gets a random id that is appended to a semicolon-separated list in ObscuredPrefs,
 * and CancelAllNotifications walks that list to cancel each id and then deletes the list. On
 * startup and whenever the app resumes, everything pending is cancelled; when the app is paused,
 * the pending set is cancelled and rebuilt from the current game timers, so repeated pauses do not
 * stack duplicates.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;

public class NotificationsManager : MonoBehaviour 
{
	private const string scheduledNotificationsIds = "scheduledNotificationsIds";
	public string notificationSoundName = "notificationReloadSound.wav";

	void Awake()
	{
		InitGcm();
		
		CancelAllNotifications();
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			CancelAllNotifications();
		}
		else
		{
			CancelAllNotifications();
			RegisterLocalNotifications();
		}
	}

	void CancelAllNotifications()
	{
		DDebug.Log("Cancel All Notifications", LogTags.notifications);
		var ids = ObscuredPrefs.GetString(scheduledNotificationsIds, string.Empty);
		// The trailing ';' leaves an empty last element, and an empty pref splits into one empty
		// element; both are skipped below.
		var seperatedIds = ids.Split(';');
		foreach (var id in seperatedIds)
		{
			if (string.IsNullOrEmpty(id)) 
				continue;
			
			CancelNotification(id);
		}
		ObscuredPrefs.DeleteKey(scheduledNotificationsIds);
	}
	
	void RegisterLocalNotifications()
	{
		// Nothing is scheduled, not even the retention messages, until the tutorial is passed.
		if (!TutorialManager.TutorialPassed())
		{
			return;
		}
		
		DDebug.Log("Register Local Notifications", LogTags.notifications);

		//energy refill
		if (!DailyChallengeController.HasMaxEnergy())
		{
			var i = 5; //add pessimism
			// Seconds until energy is full: the time to the next unit plus one full refill period
			// for each further missing unit. Example: 120 s to the next unit, max 5, current 2 and
			// a 30 minute refill give 120 + 2*1800 = 3720, plus 5 here and 5 more below, so the
			// delay is 3730 s.
			i += (int)(DailyChallengeController.GetTimeUntilNextEnergy() + (DailyChallengeController.GetMaxEnergy() - 1 - DailyChallengeController.GetCurrentEnergy()) * DailyChallengeController.oneEnergyRefillTimeInMinutes * 60);
			SendLocalNotification("Major GUN", Localization.Get("PushEnergy", true), 5 + i);
		}

        //weapon trial mission
        if (WeaponTrialMissionTimer.TimeUntilNextMission > 0)
        {
            SendLocalNotification("Major GUN", Localization.Get("weapontrialpush", true), 5 + (int)WeaponTrialMissionTimer.TimeUntilNextMission);
        }

		var nextStarBonusTime = StarBonusTimeManager.TimeUntilNextBonus;
		//star bonus
		if (nextStarBonusTime > 0)
		{
			SendLocalNotification("Major GUN", Localization.Get("starbonuspush", true), 5 + nextStarBonusTime);
		}
		
		//free bonus
		if (DailyRewardController.SecondsTillNextDailyReward > 0)
		{
			SendLocalNotification("Major GUN", Localization.Get("freeBonusPush", true), 5 + (int)DailyRewardController.SecondsTillNextDailyReward);
		}
		
		var upgradesDeliveryTimes = DailyChallengeController.GetUpgradesDeliveryTimes();
		//upgrades ready	
		if (upgradesDeliveryTimes != null)
		{
			// Sorted so that a delivery less than 60 s after the last scheduled one is dropped and
			// shares its notification; times 100, 130 and 200 schedule only 100 and 200.
			upgradesDeliveryTimes.Sort();
			long prevTime = -1;
			foreach (var time in upgradesDeliveryTimes)
			{
				if (prevTime > 0 && time - prevTime < 60)
					continue;
				
				SendLocalNotification("Major GUN", Localization.Get("PushUpgradeReady", true), 5 + (int)time);
				prevTime = time;
			}
		}

		//retention
		var tomorrow = DateTime.Now.AddDays(1);
		// Minutes and seconds are zeroed but the hour is kept, so the first retention note falls
		// at the top of the current hour tomorrow: at 10:25 it comes 84900 s from now, and each
		// later note comes one day after the previous one.
		var startOfTomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, tomorrow.Hour, 0, 0);
		
		var secondsInDay = 3600 * 24;
		var numOfNotes = 14;
		var timeForFirstRetantionNote = (int)startOfTomorrow.Subtract(DateTime.Now).TotalSeconds;
		var numOfRetentionPhrases = 5;
		//^ we want to ensure that two types of push wont be placed in a row, so we create queue
		var retentionTypeQueue = new List<int>();
		var notificationsTimes = new int[numOfNotes];
		var notificationsTexts = new string[numOfNotes];
		for (var i = 0; i < numOfNotes; i++)
		{
			//refill queue
			var queueCount = retentionTypeQueue.Count;
			// Refilled when two or fewer phrases remain; each index from 0 to 4 except the current
			// head is inserted at a random spot after the entries still queued.
			if (queueCount <= numOfRetentionPhrases - 3)
			{
				for (var j = 0; j < numOfRetentionPhrases; j++)
				{
					if (queueCount > 0 && retentionTypeQueue[0] == j)
					{
						continue;
					}
					retentionTypeQueue.Insert(UnityEngine.Random.Range(queueCount, retentionTypeQueue.Count), j);
				}
			}
			
			notificationsTimes[i] = timeForFirstRetantionNote + i * secondsInDay;
			notificationsTexts[i] = Localization.Get("retentionNotification" + retentionTypeQueue[0], true);
			
			retentionTypeQueue.RemoveAt(0);
		}
		
		var title = "Major GUN";
		
		for (var i = 0; i < numOfNotes; i++)
		{
			SendLocalNotification(title, notificationsTexts[i], notificationsTimes[i]);
		}
	}
	
	void InitGcm()
	{
		AndroidJavaClass client = new AndroidJavaClass("com.androidnative.features.notifications.LocalNotificationManager");
		client.CallStatic("InitPushNotifications", new object[4]
		{ 
			"ic_launcher",
			string.Empty,
			"true", 
			"false"
		});
	}

	void SendLocalNotification (string title, string msg, int delayInSecounds) 
	{
		var id = UnityEngine.Random.Range(0, int.MaxValue);
		ObscuredPrefs.SetString(scheduledNotificationsIds, ObscuredPrefs.GetString(scheduledNotificationsIds, string.Empty) + id.ToString() + ";");
		ObscuredPrefs.Save();
		
		var client = new AndroidJavaClass("com.androidnative.features.notifications.LocalNotificationManager");
		
		client.CallStatic("ScheduleLocalNotification", new object[9] {
			title,
			msg, 
			delayInSecounds.ToString(), 
			id.ToString(), 
			"push_small",
			"android_notification_sound",
			"true",
			"true",
			"push_big"
		});
	}
	
    private void CancelNotification(string id)
	{
		AndroidJavaClass client = new AndroidJavaClass("com.androidnative.features.notifications.LocalNotificationManager");
		client.CallStatic("canselLocalNotification", new object[] { id });
	}
}
