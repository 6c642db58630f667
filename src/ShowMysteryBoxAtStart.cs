/*
 * On Start, dispatches the "showMysteryBox" event with a null callback.
 */
using UnityEngine;

public class ShowMysteryBoxAtStart : MonoBehaviour
{
	void Start ()
	{
		Evt<System.Action>.Dispatch("showMysteryBox", null);
	}
}
