/*
 * Orders Unity GameObjects by name, ignoring letter case, for sorts that take an IComparer.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class GameObjectComparer:IComparer<GameObject> {
	#region IComparer implementation
	public GameObjectComparer ()
	{
	}
	public int Compare (GameObject x, GameObject y)
	{
		// The comparer uses the current culture's casing rules, so "apple" and "Apple" compare
		// equal.
		return new CaseInsensitiveComparer().Compare(x.name,y.name);
	}
	#endregion
}
