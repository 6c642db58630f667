/*
 * Fills a confirm/reject popup that compares local and server progress. It shows a fixed localized
 * description, the furthest world with progress for each side, and a line built from the server
 * snapshot's time and device name. SetAdditional stores the device and time before filling the
 * progress, because the last progress line formats them.
 */
using UnityEngine;
using System;
using UnityHelpers;
using Localize = Localization;

public class ConfirmRejectProgressMonit : ConfirmRejectMonit {
	[SerializeField]
	protected UILabel _MessageLocalDataCompletion;
	[SerializeField]
	protected UILabel _MessageServerDataCompletion;
	[SerializeField]
	protected UILabel _MessageServerDataDeviceDate;

	/// <summary>
	/// Kept across calls, so empty input leaves the values from an earlier call in place.
	/// </summary>
	private string _snapshotTime;
	private string _deviceName;

	protected void SetMessage2(string deviceName, string snapshotTime)
	{
		// When either value is empty, the error is logged, the stored fields are left unchanged,
		// and the default message is still set.
		if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(snapshotTime))
		{
			DDebug.LogError("There is not enough data on the server!", LogTags.defaultTag);
		}
		else
		{
			_deviceName = deviceName;
			_snapshotTime = snapshotTime;
		}

		SetDefaultMessage();
	}

	protected void SetDefaultMessage()
	{
		SetMessage(Localize.Get("conflictDescription"));
	}

	protected void SetMissionProgress(int[] localMissionProgress, int[] serverMissionProgress)
	{
		if (localMissionProgress.Length < localMissionProgress.Length || serverMissionProgress.Length < serverMissionProgress.Length)
		{
			DDebug.LogError("Progress popup has not enough data to fill worlds completion", LogTags.defaultTag);
		}

		bool wasLocalLoaded = false;
		bool wasServerLoaded = false;
		// Scans from the highest index down and stops at the first world with progress above zero.
		// For example, local values [100, 40, 0, 0] stop at index 1 and show the metro name with
		// 40%.
		for (var i = localMissionProgress.Length - 1; i >= 0; --i)
			{
			if (localMissionProgress[i] > 0)
			{
				// Indices 0 to 3 map to four localized map names; a higher index with progress
				// still ends the scan but sets no text.
				switch (i)
				{
					case 0:
						_MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapharbor"), localMissionProgress[0]);
						wasLocalLoaded = true;
						break;

					case 1:
						_MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapmetro"), localMissionProgress[1]);
						wasLocalLoaded = true;
						break;

					case 2:
						_MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapdesert"), localMissionProgress[2]);
						wasLocalLoaded = true;
						break;

					case 3:
						_MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapsiberia"), localMissionProgress[3]);
						wasLocalLoaded = true;
						break;
					default:
						break;
				}

				// Ends the scan whether or not a case matched.
				break;
			}
		}

		for (var i = serverMissionProgress.Length - 1; i >= 0; --i)
		{
			if (serverMissionProgress[i] > 0)
			{
				switch (i)
				{
					case 0:
						_MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapharbor"), serverMissionProgress[0]);
						wasServerLoaded = true;
						break;

					case 1:
						_MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapmetro"), serverMissionProgress[1]);
						wasServerLoaded = true;
						break;

					case 2:
						_MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapdesert"), serverMissionProgress[2]);
						wasServerLoaded = true;
						break;

					case 3:
						_MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapsiberia"), serverMissionProgress[3]);
						wasServerLoaded = true;
						break;
					default:
						break;
				}

				break;
			}
		}

		// When no world could be shown, the text falls back to the harbor map at 0%.
		if (!wasLocalLoaded)
		{
			_MessageLocalDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapharbor"), 0);
		}

		if (!wasServerLoaded)
		{
			_MessageServerDataCompletion.text = string.Format("{0} : {1}%", Localize.Get("mapharbor"), 0);
		}

		// The localized format receives the snapshot time as {0} and the device name as {1}.
		_MessageServerDataDeviceDate.text = string.Format(Localize.Get("dateDeviceConflictMessage"), _snapshotTime, _deviceName);
	}

	public void SetAdditional(string deviceName, string snapshotTime, int[] localWorldProgress, int[] serverWorldProgress)
	{
		SetMessage2(deviceName, snapshotTime);
		SetMissionProgress(localWorldProgress, serverWorldProgress);
	}
}
