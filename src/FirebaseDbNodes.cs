/*
 * Defines serializable data holders for a user, an invitation, a friends list, leaderboard scores
 * and a leaderboard. User and LeaderboardScore turn themselves into string-keyed dictionaries
 * whose keys match their field names. User, FriendsList and Leaderboard produce copies through
 * ICloneable. The classes share no state and need no call order.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System;

public class FirebaseDbNodes {

	/// <summary>
	/// User Info
	/// </summary>
	[Serializable]
	public class User : ICloneable {

		public string name;
		public string deltaDnaId;
		public string facebookId;
		public string gamecenterId;
		public string playgamesId;
		public string timestamp;


		/// <summary>
		/// Every parameter defaults to an empty string, so new User() leaves all six fields as ""
		/// rather than null; Clone uses that constructor and then overwrites each field.
		/// </summary>
		public User (string username = "", string deltaId = "", string facebookId = "", string gamecenterId = "", string playgamesId = "", string timestamp = "") {
			name = username;
			deltaDnaId = deltaId;
			this.facebookId = facebookId;
			this.gamecenterId = gamecenterId;
			this.playgamesId = playgamesId;
			this.timestamp = timestamp;
		}


		public object Clone () {
			User newUser = new User () {
				name = name,
				deltaDnaId = deltaDnaId,
				facebookId = facebookId,
				gamecenterId = gamecenterId,
				playgamesId = playgamesId,
				timestamp = timestamp
			};

			return newUser;
		}

		/// <summary>
		/// The four fixed keys are always written, even when their values are null, while
		/// gamecenterId and playgamesId are added only when non-empty; a user with neither yields
		/// just four entries.
		/// </summary>
		public Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> userData = new Dictionary<string, object> () {
				{ "name", name },
				{ "deltaDnaId", deltaDnaId },
				{ "facebookId", facebookId },
				{ "timestamp", timestamp}
			};
			if (!String.IsNullOrEmpty (gamecenterId)) {
				userData.Add ("gamecenterId", gamecenterId); 
			}

			if (!String.IsNullOrEmpty (playgamesId)) {
				userData.Add ("playgamesId", playgamesId); 
			}

			return userData;
		}
	}

	/// <summary>
	/// Invitation Info
	/// </summary>
	[Serializable]
	public class Invitation {

		public string receiverId;
		public bool accepted;
		public bool prizeClaimed;

		public Invitation () {				
		}		
	}

	/// <summary>
	/// Friends List
	/// </summary>
	[Serializable]
	public class FriendsList : ICloneable {

		public List<string> friendsIds = new List<string>();

		public FriendsList () {

		}

		/// <summary>
		/// The copy gets its own list, so adding or removing ids on one FriendsList leaves the
		/// other unchanged.
		/// </summary>
		public object Clone () {
			FriendsList newList = new FriendsList ();
			newList.friendsIds.AddRange (friendsIds);

			return newList;
		}
	}

	/// <summary>
	/// Score data for Leaderboard
	/// </summary>
	[Serializable]
	public class LeaderboardScore {

		public const string timeScore = "time";
		public const string pointsScore = "points";

		public string userId;
		public int score;
		public string name;
		public string weapon;
		public string skin;
		public int rank;
		public string type;

		public LeaderboardScore (string userId = "", int score = 0, string name = "", string weapon = "", string skin = "", int rank = 0, string type = "") {
			this.userId = userId;
			this.name = name;
			this.score = score;
			this.weapon = weapon;
			this.skin = skin;
			this.rank = rank;
			this.type = type;
		}

		/// <summary>
		/// All seven fields are always written, with score and rank stored as boxed ints.
		/// </summary>
		public Dictionary<string, object> ToDictionary () {
			Dictionary<string, object> scoreData = new Dictionary<string, object> () {
				{ "userId", userId },
				{ "score", score },
				{ "name", name },
				{ "weapon", weapon },
				{ "skin", skin },
				{ "rank", rank },
				{ "type", type },
			};

			return scoreData;
		}
	}

	[Serializable]
	public class Leaderboard : ICloneable {
		public List<LeaderboardScore> scores = new List<LeaderboardScore> ();

		public Leaderboard () {

		}

		/// <summary>
		/// Only the list is new: both leaderboards hold the same LeaderboardScore objects, so
		/// editing a score through one is seen by the other.
		/// </summary>
		public object Clone () {
			Leaderboard newLeaderboard = new Leaderboard ();
			newLeaderboard.scores.AddRange (scores);

			return newLeaderboard;
		}


	}
}
