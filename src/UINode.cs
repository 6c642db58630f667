/*
 * Tree node for UIMap that links a view to its hierarchy parent and to an optional temporary
 * parent overriding it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UINode : MonoBehaviour
{
    public GameObject view;
    public MonoBehaviour receiver;
    public bool hideParent = false;
    public bool forceInit = false;
	public bool trackHistory = false;
    public List<UINode> trackHistoryExceptions = null;
	[NonSerialized]
	public UINode parent = null;
	[NonSerialized]
	public UINode tmpParent = null;

	public UINode getParent{
		get{
			return tmpParent != null ? tmpParent : parent;
		}
	}

	/// <summary>
	/// Returns the temporary parent once and clears it, so the next walk follows parent; getParent
	/// reads it without clearing.
	/// </summary>
	public UINode popParent{
		get{
			if(tmpParent){
				UINode ret = tmpParent;
				tmpParent = null;
				return ret;
			}

			return parent;
		}
	}
}
