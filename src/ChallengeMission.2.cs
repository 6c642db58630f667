/*
 * Holds one challenge mission's settings as read from JSON by Newtonsoft.Json. The
 * [JsonConstructor] constructor receives every value, and each property carries a JsonProperty
 * name that matches its JSON key. The setters are private, so outside code can only read the
 * values after construction. Start and end dates go through IsoDateTimeConverter, which reads and
 * writes them as ISO 8601 date strings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityHelpers;

public class ChallengeMission {
	/// <summary>
	/// Json.NET binds JSON keys to these parameters by name, ignoring case. A parameter whose name
	/// matches no key receives its default: 0, null or DateTime.MinValue.
	/// </summary>
	[JsonConstructor]
	public ChallengeMission(
								int missionId, 
								int missionTypeId,
								int orderIndex,
								string missionName, 
								string localizedNameKey,
								string url, 
								string sceneName, 
								string checkpointName,
								int nextSceneIndex,
								DateTime startDate,
								DateTime endDate,
								int arenaType,
								int timeToSpend,
								int energyRequired)
	{
		this.missionId = missionId;
		this.missionTypeId = missionTypeId;
		this.missionName = missionName;
		this.localizedNameKey = localizedNameKey;
		this.sceneName = sceneName;
		this.checkpointName = checkpointName;
		this.url = url;
		this.nextSceneIndex = nextSceneIndex;
		this.startDate = startDate;
		this.endDate = endDate;
		this.arenaType = arenaType;
		this.timeToSpend = timeToSpend;
		this.energyRequired = energyRequired;
		this.orderIndex = orderIndex;
	}
		
	[JsonProperty("missionId")]
	public int missionId { get; private set; }
	[JsonProperty("missionTypeId")]
	public int missionTypeId { get; private set; }
	[JsonProperty("orderIndex")]
	public int orderIndex { get; private set; }
	[JsonProperty("missionName")]
	public string missionName { get; private set; }
	[JsonProperty("localizedNameKey")]
	public string localizedNameKey { get; private set; }
	[JsonProperty("url")]
	public string url { get; private set; }
	[JsonProperty("sceneName")]
	public string sceneName { get; private set; }
	[JsonProperty("checkpointName")]
	public string checkpointName { get; private set; }
	[JsonProperty("nextSceneIndex")]
	public int nextSceneIndex { get; private set; }
	[JsonConverter(typeof(IsoDateTimeConverter))]
	[JsonProperty("startDate")]
	public DateTime startDate { get; private set; }
	[JsonConverter(typeof(IsoDateTimeConverter))]
	[JsonProperty("endDate")]
	public DateTime endDate { get; private set; }
	[JsonProperty("arenaType")]
	public int arenaType { get; private set; }
	[JsonProperty("timeToSpend")]
	public int timeToSpend { get; private set; }

	[JsonProperty("energyRequired")]
	public int energyRequired { get; private set; }
}
