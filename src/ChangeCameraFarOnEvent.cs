/*
 * On the "ccf" event, parses the text as a number and sets it as each target camera's far clip
 * plane. Cameras whose name contains "outline" get 80% of it, so 500 gives 400.
 */
using UnityEngine;

public class ChangeCameraFarOnEvent : MonoBehaviour
{
	public Camera[] targets;

	private void Awake()
	{
		EvtBase<EvtDelegate<string>>.Register("ccf", OnFarChanged);
	}

	private void OnDestroy()
	{
		EvtBase<EvtDelegate<string>>.Unregister("ccf", OnFarChanged);
	}

	private void OnFarChanged(string newFar)
	{
		var far = float.Parse(newFar);
		foreach (var t in targets)
		{
			if (t.name.ToLower().Contains("outline"))
			{
				t.farClipPlane = far - (far * 0.2f);
			}
			else
			{
				t.farClipPlane = far;
			}
		}
	}

}
