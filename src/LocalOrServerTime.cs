/*
 * Measures the time elapsed since a saved moment, using one persistent key for server time and one
 * for local time. SaveTimeStamp records the current times and drops the server stamp when not
 * synced. WaitTime uses server time when synced and a server stamp exists, otherwise local time.
 * Both stamps are cached in memory, with -1 meaning not yet read.
 */
using UnityEngine;
using Galnovia;

public class LocalOrServerTime {

	private long _cachedServerTimestamp = -1;
	private long _cachedLocalTimestamp = -1;

	private string serverTimestampKey;
	private string localTimestampKey;

	public  LocalOrServerTime (string localKey, string serverKey)
	{
		localTimestampKey = localKey;
		serverTimestampKey = serverKey;
	}

	public long WaitTime { get {
			if (DailyChallengeController.isSync && (_cachedServerTimestamp >= 0 || PersistentData.HasKey (serverTimestampKey)))
				return DailyChallengeController.serverTime - ServerTimestamp;
			// Local elapsed time is cast to int and clamped at 0, so a saved stamp later than the
			// current local time gives 0; the server branch has no clamp.
			return Mathf.Max ((int)(DailyChallengeController.localTime - LocalTimestamp), 0);
		}
	}

	public void ResetTimeStamps(){
		LocalTimestamp = 0;
		ServerTimestamp = 0;
	}

	public void SaveTimeStamp(){
		if (DailyChallengeController.isSync) {
			ServerTimestamp = DailyChallengeController.serverTime;
		} else {
			PersistentData.DeleteKey (serverTimestampKey);
			_cachedServerTimestamp = -1;
		}
		LocalTimestamp = DailyChallengeController.localTime;
	}

	private long ServerTimestamp {
		get {
			if (_cachedServerTimestamp < 0)
				_cachedServerTimestamp = PersistentData.GetLong (serverTimestampKey, 0);
			return _cachedServerTimestamp;	
		}
		set {
			PersistentData.SetLong (serverTimestampKey, value, true);
			_cachedServerTimestamp = value;
		}
	}
	private long LocalTimestamp {
		get {
			if (_cachedLocalTimestamp < 0)
				_cachedLocalTimestamp = PersistentData.GetLong (localTimestampKey, 0);
			return _cachedLocalTimestamp;	
		}
		set {
			PersistentData.SetLong (localTimestampKey, value, true);
			_cachedLocalTimestamp = value;
		}
	}
}
