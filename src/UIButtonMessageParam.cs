/*
 * Delivers a named call to a target object, or to it and its children, when a button event matches
 * the chosen trigger. The event callbacks check enabled and the trigger, then call Send, which
 * resolves the target and hands each object to SendForObject. With a component name set, the
 * method is found on that component by reflection. Otherwise Unity's SendMessage carries
 * ParamGameObject.
 */
using System.Reflection;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Message Param")]
public class UIButtonMessageParam : MonoBehaviour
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

	public GameObject target;
	public string functionName;
	public UIButtonMessageParam.Trigger trigger;
	public bool includeChildren;

	private bool mStarted;
	private bool mHighlighted;

	public string componentName;
	public GameObject ParamGameObject;

	private void Start()
	{
		this.mStarted = true;
	}

	private void OnEnable()
	{
		if (this.mStarted && this.mHighlighted)
		{
			this.OnHover(UICamera.IsHighlighted(base.gameObject));
		}
	}

	private void OnHover(bool isOver)
	{
		if (base.enabled)
		{
			if ((isOver && this.trigger == UIButtonMessageParam.Trigger.OnMouseOver) || (!isOver && this.trigger == UIButtonMessageParam.Trigger.OnMouseOut))
			{
				this.Send();
			}
			this.mHighlighted = isOver;
		}
	}

	private void OnPress(bool isPressed)
	{
		if (base.enabled && ((isPressed && this.trigger == UIButtonMessageParam.Trigger.OnPress) || (!isPressed && this.trigger == UIButtonMessageParam.Trigger.OnRelease)))
		{
			this.Send();
		}
	}

	private void OnClick()
	{
		if (base.enabled && this.trigger == UIButtonMessageParam.Trigger.OnClick)
		{
			this.Send();
		}
	}

	private void OnDoubleClick()
	{
		if (base.enabled && this.trigger == UIButtonMessageParam.Trigger.OnDoubleClick)
		{
			this.Send();
		}
	}

	public void Send()
	{
		if (string.IsNullOrEmpty(this.functionName))
		{
			return;
		}
		if (this.target == null)
		{
			this.target = base.gameObject;
		}
		if (this.includeChildren)
		{
			// GetComponentsInChildren also returns the target's own Transform, so the target
			// receives the call along with each active descendant.
			Transform[] componentsInChildren = this.target.GetComponentsInChildren<Transform>();
			int i = 0;
			int num = componentsInChildren.Length;
			while (i < num)
			{
				Transform transform = componentsInChildren[i];
				this.SendForObject(transform.gameObject);
				i++;
			}
		}
		else
		{
			this.SendForObject(this.target);
		}
	}

	private void SendForObject(GameObject go)
	{
        if(!string.IsNullOrEmpty(componentName))
        {
            Component comp = go.GetComponent(componentName);
            MethodInfo mi = comp.GetType().GetMethod(functionName);
            // A null ParamGameObject means a parameterless call; otherwise the object is passed as
            // the single argument.
            if(ParamGameObject == null)
            {
                mi.Invoke(comp, null);
            }
            else
            {
                mi.Invoke(comp, new object[] { ParamGameObject });
            }
        }
        else
        {
		    // DontRequireReceiver lets objects with no matching method be skipped silently, and
		    // the parameter is passed even when it is null.
		    go.SendMessage(this.functionName, this.ParamGameObject, SendMessageOptions.DontRequireReceiver);
        }
	}
}
