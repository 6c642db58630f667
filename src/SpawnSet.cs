/*
 * Weighted set of prefabs with percentage weights. keysList and valuesList are parallel lists, and
 * objects mirrors keysList. RandomObject rolls from 0 to 100 against cumulative weights and
 * recurses into nested sets. Add and Remove keep the three lists in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnSet : MonoBehaviour {
	[SerializeField]
	private List<GameObject> objects = new List<GameObject>();
	
	[SerializeField]
	private List<GameObject> keysList = new List<GameObject>();
	
	[SerializeField]
	private List<float> valuesList = new List<float>();

	public float this[GameObject key]
	{
		// Unknown keys read as 0, and writes to unknown keys are ignored.
		get { return GetValue(key); }
		set { SetValue(key, value); }
	}

	public List<GameObject> Objects {
		get { return objects; }
	}

	public bool ContainsPrefab(GameObject prefab)
	{
		return (keysList.IndexOf(prefab) != -1);
	}
	
	public void Add(GameObject key, float data)
	{
		// Duplicate keys are ignored.
		if (keysList.IndexOf(key) == -1)
		{
			objects.Add(key);
			keysList.Add(key);
			valuesList.Add(data);
		}
	}
	
	public void Remove(GameObject key)
	{
		int index = keysList.IndexOf(key);
		
		if (index != -1)
		{
			objects.Remove(key);
			keysList.RemoveAt(index);
			valuesList.RemoveAt(index);
		}
	}

	public float Total() {
		float total = 0.0f;
		foreach(float val in valuesList) {
			total += val;
		}

		return total;
	}

	public float Free() {
		return (100.0f - Total());
	}

	/// <summary>
	/// Rescales the weights in proportion so they add up to toDistribute, rounding each. Weights of
	/// 1, 1, 1 with 100 give 33 each, leaving 1, which goes to the first weight: 34, 33, 33. A
	/// total of zero splits the amount evenly.
	/// </summary>
	public void Distribute(float toDistribute)
	{
		float total = Total();
		
		float summ = toDistribute;
		
		for(int i = 0; i < valuesList.Count; i++)
		{
			float val = valuesList[i];
			
			float percent = (total == 0f) ? 1f / valuesList.Count : val / total;
			
			float r = percent * toDistribute;
			r = Mathf.Round(r);
			
			summ -= r;
			
			valuesList[i] = r;
		}
		
		int count = Mathf.RoundToInt(Mathf.Abs(summ));

		for (int i = 0; i < count; i++)
		{
			valuesList[i] += summ / count;
		}
	}

	public GameObject RandomObject() {
		float random = Random.Range(0f, 100f);
		float summ = 0;
		foreach(GameObject key in objects) {
			summ += this[key];
			
			// With weights of 30 and 70, a roll of 45 passes 30 and lands on the second key. A
			// roll above the total returns null.
			if (random <= summ) {
				SpawnSet set = key.GetComponent<SpawnSet>();
				if(set != null) {
					return set.RandomObject();
				} else {
					return GetChallengePrefab(key);
				}
			}
		}
		
		return  null;
	}

	public GameObject GetChallengePrefab(GameObject prefab)
	{
		// When forced, and this set's name carries one of the grenade or bazooka markers, the
		// chosen prefab is kept if it throws grenades or bazookas. Otherwise the first such prefab
		// in objects is used, and failing that the chosen prefab.
		if (ChallengeBalance.instance.forceGrenadeOrBazooka)
		{
			if (name.Contains("WithB&G") || name.Contains("WithBazooka") || name.Contains("WithGrenade"))
			{
				EnemyShooting shooter = prefab.GetComponent<EnemyShooting>();

				if (shooter != null && (shooter.grenadeThrower || shooter.bazookaThrower))
				{
					return prefab;
				}

				foreach (GameObject spawn in objects)
				{
					EnemyShooting aux = spawn.GetComponent<EnemyShooting>();
					if (aux != null && (aux.grenadeThrower || aux.bazookaThrower))
					{
						return spawn;
					}
				}
			}
		}

		return prefab;
	}

	private float GetValue(GameObject key)
	{
		int index = keysList.IndexOf(key);
		
		return (index == -1) ? 0 : valuesList[index];
	}
	
	private void SetValue(GameObject key, float val)
	{
		int index = keysList.IndexOf(key);
		
		if (index != -1)
		{
			valuesList[index] = val;
		}
	}
}
