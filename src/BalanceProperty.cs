/*
 * One step of a balance curve: _value applies from the 1-based position _from onward.
 */
using UnityEngine;

[System.Serializable]
public class BalanceProperty
{
	public float _value = 0;
	public int _from = 1;
}
