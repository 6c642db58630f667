/*
 * Copies the parent widget's alpha onto the target every frame.
 */
using UnityEngine;

public class FollowAlpha : MonoBehaviour
{
	public UIWidget parent;
	public UIWidget target;

	void Update()
	{
		target.alpha = parent.alpha;
	}
}
