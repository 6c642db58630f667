/*
 * Calls a named public method on the target component, by reflection, when a button event on this
 * object matches the chosen trigger. Each event callback checks that the component is enabled and
 * the trigger matches, then calls Send. Send checks the method name and the target before
 * SendForObject looks up the method and invokes it.
 */
using System.Reflection;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Invoke")]
public class UIButtonInvoke<T> : MonoBehaviour
{
    public enum Trigger
	{
		OnClick = 0,
		OnMouseOver = 1,
		OnMouseOut = 2,
		OnPress = 3,
		OnRelease = 4,
		OnDoubleClick = 5,
	}

	public MonoBehaviour target;
	public string methodName;
	public UIButtonInvoke<T>.Trigger trigger;
	public T parameter = default(T);

	private bool mStarted;
	private bool mHighlighted;

	private void Start()
	{
		this.mStarted = true;
	}

	private void OnEnable()
	{
		// This runs only after Start, and only if the last hover was an enter. Re-reading the
		// highlight here lets a pointer that left while the component was disabled fire OnMouseOut
		// now.
		if (this.mStarted && this.mHighlighted)
		{
			this.OnHover(UICamera.IsHighlighted(base.gameObject));
		}
	}

	private void OnHover(bool isOver)
	{
		if (base.enabled)
		{
			if ((isOver && this.trigger == UIButtonInvoke<T>.Trigger.OnMouseOver) || (!isOver && this.trigger == UIButtonInvoke<T>.Trigger.OnMouseOut))
			{
				this.Send();
			}
			this.mHighlighted = isOver;
		}
	}

	private void OnPress(bool isPressed)
	{
		if (base.enabled && ((isPressed && this.trigger == UIButtonInvoke<T>.Trigger.OnPress) || (!isPressed && this.trigger == UIButtonInvoke<T>.Trigger.OnRelease)))
		{
			this.Send();
		}
	}

	private void OnClick()
	{
		if (base.enabled && this.trigger == UIButtonInvoke<T>.Trigger.OnClick)
		{
			this.Send();
		}
	}

	private void OnDoubleClick()
	{
		if (base.enabled && this.trigger == UIButtonInvoke<T>.Trigger.OnDoubleClick)
		{
			this.Send();
		}
	}

	public void Send()
	{
		if (string.IsNullOrEmpty(this.methodName))
		{
			return;
		}
		if (this.target == null)
		{
			return;
		}
		this.SendForObject(this.target);
	}

	private void SendForObject(Component obj)
	{
        MethodInfo mi = obj.GetType().GetMethod(this.methodName);
        // For a reference T the default is null, so the method is called with no arguments. For a
        // value type T, parameter is never null, so it is always passed as the single argument.
        if(parameter == null)
        {
            mi.Invoke(obj, null);
        }
        else
        {
            mi.Invoke(obj, new object[] { parameter});
        }
	}
}
