using UnityEngine;

/// <summary>
/// This class exists in order to set all given text labels
/// to the lowest font size among them.
/// </summary>
public class ToLowestFontSize : MonoBehaviour
{
	/// <summary>
	/// Elements must not be null; a null entry throws in Start.
	/// </summary>
	public UIText[] labels;

	void Start ()
	{
		if (labels == null || labels.Length == 0)
			return;

		// Two passes: find the smallest size first, then apply it to all labels.
		int minSize = int.MaxValue;
		foreach (UIText label in labels)
		{
			if (label.fontSize < minSize)
				minSize = label.fontSize;
		}

		foreach (UIText label in labels)
		{
			label.fontSize = minSize; 
		}
	}
}
