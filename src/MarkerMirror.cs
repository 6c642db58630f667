using UnityEngine;

/// <summary>
/// Mirror to the minimap enemy:
/// shows counter if several enemies are close 
/// to each other, displaying the number of them.
/// </summary>
public class MarkerMirror : MonoBehaviour
{
	[SerializeField]
	private UILabel counterLabel;
	[SerializeField]
	private GameObject markerGameObject;

	public int CurrentActiveCount { get; private set; }

	private bool _invisible;
	private UIWidget _widget;

	/// <summary>
	/// A count of 0 or below hides the marker and stores 0.
	/// </summary>
	public void UpdateMirror(int activeCount)
	{
		if (activeCount > 0)
		{
			markerGameObject.SetActive(true);
			// Reapplies the invisible state, since re-enabling the marker would otherwise leave
			// the alpha stale.
			if (_invisible)
			{
				MakeInvisible(true);
			}
			counterLabel.text = activeCount.ToString();
			CurrentActiveCount = activeCount;
		}
		else
		{
			markerGameObject.SetActive(false);
			CurrentActiveCount = 0;
		}
	}

	public void MakeInvisible(bool value)
	{
		if (_widget == null)
			_widget = GetComponent<UIWidget>();

		// The invisible flag changes only when a UIWidget exists on this object.
		if (_widget != null)
		{
			_invisible = value;
			_widget.alpha = value ? 0f : 1f;
		}
	}
}
