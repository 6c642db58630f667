/*
 * In Start, configures and starts the Batch push plugin with the serialized GCM sender ID and the
 * live iOS and Android API keys. It then sets the plugin's custom user ID to the DeltaDNA user ID.
 */
using UnityEngine;
using Batch;

public class BatchInitializer : MonoBehaviour
{
	[SerializeField]
	private	string			_GCMSenderID;
	[SerializeField]
	private	string			_IOSAPIDevKey;
	[SerializeField]
	private string			_IOSAPILiveKey;
	[SerializeField]
	private	string			_AndroidAPIDevKey;
	[SerializeField]
	private	string			_AndroidAPILiveKey;
	[SerializeField]
	private BatchPlugin		_BatchPlugin;

	public void Awake()
	{
	}

	// Use this for initialization
	void Start ()
	{
		_BatchPlugin.Push.GCMSenderID = _GCMSenderID;

		Batch.Config	config = new Batch.Config();
		config.IOSAPIKey = _IOSAPILiveKey;
		config.AndroidAPIKey = _AndroidAPILiveKey;
		_BatchPlugin.StartPlugin(config);

		_BatchPlugin.DefaultUserProfile.CustomUserID = DeltaDNA.DDNA.Instance.UserID;
	}	
}
