using System;
using System.Collections.Generic;

/// <summary>
/// What is stored beside a cloud profile ("profiles/&lt;id&gt;/metadata"): when it was written,
/// from which device, and how far the player was in the first worlds. The conflict popup shows it.
/// </summary>
public class MetadataProfile
{
	public const int WORLDS_COUNT = 4;

	private const string TIMESTAMP_KEY = "timestamp";
	private const string DEVICE_NAME_KEY = "deviceName";
	private const string WORLD_PROGRESS_KEY = "worldProgress";
	private const char WORLD_PROGRESS_SEPARATOR = ',';

	public long timestamp = -1;
	public string deviceName = string.Empty;
	/// <summary>Whole percentages, one for each of the first worlds.</summary>
	public int[] worldProgress = new int[WORLDS_COUNT];

	public MetadataProfile()
	{
	}

	public MetadataProfile(long timestamp, string deviceName, int[] worldProgress)
	{
		this.timestamp = timestamp;
		this.deviceName = deviceName ?? string.Empty;
		for (int i = 0; worldProgress != null && i < WORLDS_COUNT && i < worldProgress.Length; i++)
		{
			this.worldProgress[i] = worldProgress[i];
		}
	}

	/// <summary>
	/// The progress is kept as one text, "12,100,0,0", since the database has no arrays.
	/// </summary>
	public Dictionary<string, object> ToDictionary()
	{
		string[] progress = new string[WORLDS_COUNT];
		for (int i = 0; i < WORLDS_COUNT; i++)
		{
			progress[i] = worldProgress[i].ToString();
		}
		return new Dictionary<string, object>()
		{
			{ TIMESTAMP_KEY, timestamp },
			{ DEVICE_NAME_KEY, deviceName },
			{ WORLD_PROGRESS_KEY, string.Join(WORLD_PROGRESS_SEPARATOR.ToString(), progress) }
		};
	}

	/// <summary>
	/// Missing or unreadable entries keep their defaults (timestamp -1, no device, no progress).
	/// </summary>
	public static MetadataProfile FromDictionary(Dictionary<string, object> data)
	{
		MetadataProfile metadata = new MetadataProfile();
		if (data == null)
		{
			return metadata;
		}
		object value;
		if (data.TryGetValue(TIMESTAMP_KEY, out value) && value != null)
		{
			try
			{
				metadata.timestamp = Convert.ToInt64(value);
			}
			catch (Exception)
			{
				metadata.timestamp = -1;
			}
		}
		if (data.TryGetValue(DEVICE_NAME_KEY, out value) && value != null)
		{
			metadata.deviceName = value.ToString();
		}
		if (data.TryGetValue(WORLD_PROGRESS_KEY, out value) && value != null)
		{
			string[] progress = value.ToString().Split(WORLD_PROGRESS_SEPARATOR);
			for (int i = 0; i < WORLDS_COUNT && i < progress.Length; i++)
			{
				int.TryParse(progress[i], out metadata.worldProgress[i]);
			}
		}
		return metadata;
	}
}
