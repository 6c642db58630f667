using System;
using System.Collections.Generic;
using Galnovia.dataSynchro;
using UnityEngine;

namespace Galnovia.FirebaseIntegration
{
	/// <summary>
	/// The external storage and the timestamp source of PersistentDataSynchro in the game: it sits
	/// on the synchro's object and keeps the saved-data image in the player's Firebase profile
	/// ("profiles/&lt;user id&gt;/dataimage"), with the write time, the device and the world progress
	/// beside it. The server time comes from GetTimeStamp.
	/// </summary>
	public class FirebaseSynchroBridge : MonoBehaviour, IExternalStorage, ITimestamp
	{
		private const long TIMESTAMP_NEVER_SET = -1;

		public static FirebaseSynchroBridge Instance { get; private set; }

		/// <summary>
		/// The metadata last read from or written to the database.
		/// </summary>
		private MetadataProfile _externalMetadata;

		#region Unity Events

		private void Awake()
		{
			Instance = this;
			// Whichever of the two components is added last makes the synchro see both.
			PersistentDataSynchro synchro = GetComponent<PersistentDataSynchro>();
			if (synchro != null)
			{
				synchro.Initialize(this, this);
			}
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		#endregion

		#region Conflict details

		/// <summary>
		/// Device that wrote the cloud profile, as read by the last timestamp request.
		/// </summary>
		public string GetDeviceName()
		{
			return _externalMetadata != null ? _externalMetadata.deviceName : string.Empty;
		}

		/// <summary>
		/// Progress of the first four worlds in the cloud profile, in whole percentages.
		/// </summary>
		public int[] GetWorldProgress()
		{
			int[] progress = new int[MetadataProfile.WORLDS_COUNT];
			if (_externalMetadata != null)
			{
				Array.Copy(_externalMetadata.worldProgress, progress, progress.Length);
			}
			return progress;
		}

		#endregion

		#region IExternalStorage

		public bool IsExternalStorageAvailable()
		{
			return FirebaseManager.Instance.IsSignedIn && FirebaseManager.Instance.Db != null;
		}

		/// <summary>
		/// Answers -1 when the player has no cloud profile yet.
		/// </summary>
		public void GetLastUpdateTimestamp(Action<long> onTimestampReceived)
		{
			FirebaseManager.Instance.Db.GetProfileMetadata(FirebaseManager.Instance.UserId, (metadata) =>
			{
				_externalMetadata = metadata != null ? MetadataProfile.FromDictionary(metadata) : null;
				onTimestampReceived(_externalMetadata != null ? _externalMetadata.timestamp : TIMESTAMP_NEVER_SET);
			});
		}

		public void GetAppDataImage(Action<Dictionary<string, object>> onAppDataImageReceived)
		{
			FirebaseManager.Instance.Db.GetProfile(FirebaseManager.Instance.UserId, onAppDataImageReceived);
		}

		public void SetAppDataImage(Dictionary<string, object> dataImage, long timestamp, Action<bool> onAppDataImageSet)
		{
			MetadataProfile metadata = new MetadataProfile(timestamp, SystemInfo.deviceName, GetLocalWorldProgress());
			FirebaseManager.Instance.Db.SaveProfile(FirebaseManager.Instance.UserId, dataImage, metadata, (success) =>
			{
				if (success)
				{
					_externalMetadata = metadata;
				}
				onAppDataImageSet(success);
			});
		}

		#endregion

		#region ITimestamp

		public bool IsTimestampAvailable()
		{
			return UnityHelpers.MonoSingleton<GetTimeStamp>.instance.IsSync;
		}

		/// <summary>
		/// Server time in seconds, or -1 until it is known.
		/// </summary>
		public long GetTimestamp()
		{
			if (UnityHelpers.MonoSingleton<GetTimeStamp>.instance.IsSync)
			{
				return UnityHelpers.MonoSingleton<GetTimeStamp>.instance.RawTimeStamp;
			}
			return TIMESTAMP_NEVER_SET;
		}

		#endregion

		/// <summary>
		/// Same measure the conflict popup shows for the local profile.
		/// </summary>
		private static int[] GetLocalWorldProgress()
		{
			int[] progress = new int[MetadataProfile.WORLDS_COUNT];
			AllChallengeMissions allWorlds = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions;
			if (allWorlds == null || allWorlds.missionSets == null)
			{
				return progress;
			}
			for (int i = 0; i < progress.Length && i < allWorlds.missionSets.Count; i++)
			{
				progress[i] = Mathf.RoundToInt(allWorlds.missionSets[i].GetWorldProgress() * 100);
			}
			return progress;
		}
	}
}
