/*
 * On click, pushes the scroll view sideways by setting its x momentum, which is -50 by default.
 */
using UnityEngine;

public class MoveScrollViewToBeVisible : MonoBehaviour
{
	public float momentum = -50f;
	public UIScrollView scrollView;

	private void OnClick()
	{
        this.scrollView.currentMomentum = new Vector3(this.momentum, 0);
	}
}
