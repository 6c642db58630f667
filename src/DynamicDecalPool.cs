/*
 * Keeps twenty decal objects parked far below the scene under a "Decals" root, and Init must run
 * before any request. Each request takes the oldest, moves it to the back and places it on a
 * target, so the twenty-first decal reuses the first.
 */
using UnityEngine;
using System.Collections.Generic;

internal class Decal
{
	public Transform transform;
	public Decal(Transform transform)
	{
		this.transform = transform;
	}
}

public class DynamicDecalPool : UnityHelpers.MonoSingleton<DynamicDecalPool>
{
	const int DECAL_COUNT = 20;

	[SerializeField]
	public GameObject _DecalPrefab;

	Transform _decalsPoolRoot = null;

	public Vector3 instantiateLocation = new Vector3(0.0f, -1000.0f, 0.0f);

	List<Decal> _decals = new List<Decal>();

	public override void Init()
	{
		Debug.Log("OnInit");

		_decalsPoolRoot = new GameObject().transform;
		_decalsPoolRoot.name = "Decals";

		for (int i = 0; i < DECAL_COUNT; ++i)
		{
			AddDecal(_decals, _DecalPrefab);
		}
	}

	Decal AddDecal(List<Decal> decalsList, GameObject prefab)
	{
		GameObject go = Instantiate(prefab, instantiateLocation, Quaternion.identity) as GameObject;
		go.transform.parent = _decalsPoolRoot;
		Decal decal = new Decal(go.transform);
		decalsList.Add(decal);
		return decal;
	}

	public Transform GetDecal()
	{
		// lastIndex is read before the removal, and the count is the same after the re-add, so it
		// points at the object just moved to the back or at its new replacement.
		int lastIndex = _decals.Count - 1;
		Decal first = _decals[0];
		_decals.RemoveAt(0);
		if (first.transform == null)
		{
			first = AddDecal(_decals, _DecalPrefab);
		}
		else
		{
			_decals.Add(first);
		}
		return _decals[lastIndex].transform;
	}

	public Transform ShowDecal(Vector3 position, Transform targetObject)
	{
		Transform decal = GetDecal();
		decal.position = position;
		decal.forward = targetObject.forward;
		// Parenting makes the decal follow the target and die with it, which is why GetDecal
		// checks for a null transform.
		decal.parent = targetObject;
		return decal;
	}
}
