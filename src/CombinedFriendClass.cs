/*
 * Describes one friend entry, or the player when isPlayer is set, by Facebook ID and name; the
 * static dictionaries hold images and scores shared by every instance.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityHelpers;

public class CombinedFriendClass
{
	public string name;
	/// <summary>
	/// Static, so an entry added through one friend is visible through every other instance.
	/// </summary>
	public static Dictionary<string, Texture2D> facebookFriendsImages = new Dictionary<string, Texture2D>();
	public static Dictionary<string, int> facebookFriendsScores = new Dictionary<string, int>();
	public string facebookID;
	public bool isPlayer;
	private bool fbImageDownloaded;
	private static List<string> fbImageQueue = new List<string>();
	private static string currentFBImageID = null;
	private static int fbImageRequests = 0;
	
	private Dictionary<string, object> fbFriend = null;
	
	public Texture2D image = null;
	
	public CombinedFriendClass(string facebookId)
	{
		facebookID = facebookId;
	}
	
	public CombinedFriendClass(string id, string fbId, string gcId, string name, int score = 0, int rank = 0, bool isPlayer = false)
	{
		this.facebookID = fbId;
		this.name = name;
		this.isPlayer = isPlayer;
	}
	
	public string FBName
	{
		get
		{
			// Gives the first_name entry of fbFriend, or an empty string when fbFriend is null or
			// has no such key.
			if (fbFriend != null && fbFriend.ContainsKey("first_name"))
			{
				return fbFriend["first_name"].ToString();
			}
			return string.Empty;
		}
	}
}
