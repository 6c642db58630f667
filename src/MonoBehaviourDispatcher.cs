/*
 * Forwards Unity's enable, disable and click messages to callbacks set from outside, passing this
 * GameObject to each.
 */
using System;
using UnityEngine;

public class MonoBehaviourDispatcher : MonoBehaviour
{
	public Action<GameObject> onEnable;

	public Action<GameObject> onDisable;

	public Action<GameObject> onClick;

	public void OnEnable()
	{
		// An unset callback is skipped. The Unity null check also skips a destroyed component.
		if (this.onEnable != null && this != null)
		{
			this.onEnable(base.gameObject);
		}
	}

	public void OnDisable()
	{
		if (this.onDisable != null && this != null)
		{
			this.onDisable(base.gameObject);
		}
	}

	private void OnClick()
	{
		if (this.onClick != null && this != null)
		{
			this.onClick(base.gameObject);
		}
	}
}
