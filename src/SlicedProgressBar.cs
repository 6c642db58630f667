/*
 * Drives a segmented bar made of slice components, each of which swaps a child named "enabled"
 * with one named "disabled". SlicedProgressBar lights the first N slices, can fade in the newest
 * one, and can hide slices beyond a maximum.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class SliceComparer : IComparer<SlicedProgressBarSlice>
{
    public int Compare(SlicedProgressBarSlice x, SlicedProgressBarSlice y)
    {
        // Names are compared as text, case-insensitively, so "Slice10" sorts before "Slice2".
        return new System.Collections.CaseInsensitiveComparer().Compare(x.name, y.name);
    }
}

public class SlicedProgressBar : MonoBehaviour
{
	public List<SlicedProgressBarSlice> slices = new List<SlicedProgressBarSlice>();

	/// <summary>
	/// Slices set in the inspector win. Otherwise they are collected from direct children, and any
	/// child without the component is skipped.
	/// </summary>
	void Awake()
	{
        if (slices.Count == 0)
        {
			foreach (Transform child in transform)
			{
			    var slice = child.gameObject.GetComponent<SlicedProgressBarSlice>();
			    if (slice != null)
			        slices.Add(slice);
			}

            // Sorting applies only to slices gathered from children; an inspector list keeps its
            // order.
            slices.Sort(new SliceComparer());
        }
	}
	
	/// <summary>
	/// With amount 3, slices 0–2 turn on, and when anim is set only slice 2 fades in; amount 0
	/// turns all slices off without animation.
	/// </summary>
	public void SetAmount(int amount, bool anim = false)
	{
		for (int i = 0; i < slices.Count; ++i)
		{
			slices[i].SetEnabled(i < amount, anim && (i + 1 == amount));
		}
	}

	/// <summary>
	/// Slices at index amount and above are deactivated entirely, not just shown as off.
	/// </summary>
	public void SetMaxAmount(int amount) 
	{
		for (int i = 0; i < slices.Count; ++i)
		{
			slices[i].gameObject.SetActive(i < amount);
		}
	}
}

public class SlicedProgressBarSlice : MonoBehaviour
{
    public string Enabled = "enabled";
    private GameObject enabledObject;
    public string Disabled = "disabled";
    private GameObject disabledObject;

    private void Awake()
	{
        // Looks up the two state objects by name once, so renaming them after Awake has no effect.
        enabledObject = gameObject.FindGameObjectWithNameInChilds(Enabled);
        disabledObject = gameObject.FindGameObjectWithNameInChilds(Disabled);
	}
	
	public void SetEnabled(bool val, bool anim = false)
    {
        // Animation runs only when turning a slice on.
        if (val && anim)
        {
            if (enabledObject != null)
            {
                enabledObject.SetActive(val);
                enabledObject.GetComponent<UIWidget>().alpha = 0;
                var animAction = new UnityHelpers.FadeUIWidgetTo(1, 0.2f);
                animAction.Start(enabledObject);
            }

            if (disabledObject != null)
            {
                disabledObject.GetComponent<UIWidget>().alpha = 1;
                var fade = new FadeUIWidgetTo(0, 0.2f);
                var call = new UnityHelpers.Call(()=> 
                {
                    // The disabled object is deactivated after its 0.2 s fade, and its alpha is
                    // restored to 1 so it shows fully the next time it is activated.
                    disabledObject.SetActive(!val);
                    disabledObject.GetComponent<UIWidget>().alpha = 1;
                });

                var animAction = new UnityHelpers.Sequence(fade, call);
                animAction.Start(disabledObject);
            }
        }
        else
        {
            if (enabledObject != null)
            {
                enabledObject.SetActive(val);
            }

            if (disabledObject != null)
            {
                disabledObject.SetActive(!val);
            }
        }
    }
}
