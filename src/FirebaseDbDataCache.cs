using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of the database data the menus read often: the friend list, the two social shooting
/// range leaderboards and the users seen so far. FirebaseDbHandler fills them (Validate) whenever
/// it reads or is told about a change; readers get a copy (GetCopy), fetched again first when the
/// cached one is missing, marked dirty or older than the reader accepts.
/// </summary>
public class FirebaseDbDataCache
{
	/// <summary>
	/// One cached value. Requests that arrive while it is being fetched wait for that fetch.
	/// </summary>
	public class CachedData<T> where T : class, ICloneable
	{
		private readonly Action<Action<T>> _fetch;
		private readonly List<Action<T>> _waiting = new List<Action<T>>();
		private T _data;
		private float _validatedAt = -1f;
		private bool _dirty = true;
		private bool _fetching;

		/// <param name="fetch">Reads the value from the database; the handler validates it into this
		/// cache before it calls back.</param>
		public CachedData(Action<Action<T>> fetch)
		{
			_fetch = fetch;
		}

		public void Validate(T data)
		{
			_data = data;
			_dirty = data == null;
			_validatedAt = Time.realtimeSinceStartup;
			_fetching = false;
			AnswerWaiting();
		}

		public void SetDirty()
		{
			_dirty = true;
		}

		/// <summary>
		/// The callback gets a copy, or null when the data can't be read (no access to the
		/// database).
		/// </summary>
		public void GetCopy(Action<T> callback, float maxCacheTime = float.PositiveInfinity)
		{
			if (callback == null)
			{
				return;
			}
			if (!_dirty && _data != null && Time.realtimeSinceStartup - _validatedAt <= maxCacheTime)
			{
				callback((T)_data.Clone());
				return;
			}

			_waiting.Add(callback);
			if (_fetching)
			{
				return;
			}
			_fetching = true;
			_fetch(OnFetched);
		}

		private void OnFetched(T data)
		{
			if (!_fetching)
			{
				// Already answered through Validate.
				return;
			}
			// While signed in every read ends in Validate, even when it first answers with null;
			// without access to the database nothing more comes, so the waiting readers get null.
			if (data == null && FirebaseManager.Instance.IsSignedIn)
			{
				return;
			}
			_fetching = false;
			if (data != null)
			{
				_data = data;
				_dirty = false;
				_validatedAt = Time.realtimeSinceStartup;
			}
			AnswerWaiting();
		}

		private void AnswerWaiting()
		{
			if (_waiting.Count == 0)
			{
				return;
			}
			List<Action<T>> callbacks = new List<Action<T>>(_waiting);
			_waiting.Clear();
			for (int i = 0; i < callbacks.Count; i++)
			{
				callbacks[i](_data != null ? (T)_data.Clone() : null);
			}
		}
	}

	/// <summary>
	/// Users by id, as last read.
	/// </summary>
	public class CachedUsers
	{
		private readonly Dictionary<string, FirebaseDbNodes.User> _users = new Dictionary<string, FirebaseDbNodes.User>();

		public void Validate(string userId, FirebaseDbNodes.User user)
		{
			if (string.IsNullOrEmpty(userId) || user == null)
			{
				return;
			}
			_users[userId] = (FirebaseDbNodes.User)user.Clone();
		}
	}

	public readonly CachedUsers users = new CachedUsers();
	public readonly CachedData<FirebaseDbNodes.FriendsList> friendsList;
	public readonly CachedData<FirebaseDbNodes.Leaderboard> dailyShootingRangeLeaderboard;
	public readonly CachedData<FirebaseDbNodes.Leaderboard> weeklyShootingRangeLeaderboard;

	public FirebaseDbDataCache()
	{
		friendsList = new CachedData<FirebaseDbNodes.FriendsList>(
			(callback) => FirebaseManager.Instance.Db.GetFriendsList(FirebaseManager.Instance.UserId, callback));
		dailyShootingRangeLeaderboard = new CachedData<FirebaseDbNodes.Leaderboard>(
			(callback) => FirebaseManager.Instance.Db.GetShootingRangeDailySocialLeaderboard(callback));
		weeklyShootingRangeLeaderboard = new CachedData<FirebaseDbNodes.Leaderboard>(
			(callback) => FirebaseManager.Instance.Db.GetShootingRangeWeeklySocialLeaderboard(callback));
	}
}
