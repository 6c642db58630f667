using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary> Enemy health bar manager. </summary>
public class EnemyHealthBarManager : MonoBehaviour 
{
	/// <summary>
	/// Size of the health bar pool. This determines how many health bars can
	/// display at a time. If there's more enemies, a new health bar will be
	/// created on the fly.
	/// </summary>
	public int healthBarPoolSize;
	/// <summary> List of health bars. </summary>
	public List<EnemyHealthBar> healthBars;
	/// <summary> Flag saying whether these healthbars belong to enemies or allies. </summary>
	public bool enemyHealthbars;

	/// <summary> Gets the instance. </summary>
	/// <value> The instance. </value>
	public static EnemyHealthBarManager EnemyHealthBarManagerInstance { get; private set; }
	public static EnemyHealthBarManager AllyHealthBarManagerInstance { get; private set; }

	/// <summary> Blueprint health bar. </summary>
	private EnemyHealthBar blueprint;

	void Awake()
	{
		// The first EnemyHealthBar child is the template; it stays in the list's parent but is not
		// itself pooled.
		blueprint = GetComponentInChildren<EnemyHealthBar>();
		healthBars = new List<EnemyHealthBar>(healthBarPoolSize);
		for (int i = 0; i < healthBarPoolSize; i++) {
			healthBars.Add(Instantiate(blueprint));
			// Copies take the template's parent and transform so they render in the same UI space.
			healthBars[i].transform.parent = blueprint.transform.parent;
			healthBars[i].transform.position = blueprint.transform.position;
			healthBars[i].transform.rotation = blueprint.transform.rotation;
			healthBars[i].transform.localScale = blueprint.transform.localScale;
		}

		// Each manager registers as the enemy or the ally instance; a second manager of the same
		// kind replaces the first.
		if (enemyHealthbars) {
			EnemyHealthBarManagerInstance = this;
		}
		else {
			AllyHealthBarManagerInstance = this;
		}
	}

	public void Update()
	{
		// This runs every frame
		for (int i = 0; i < healthBars.Count; i++) {
			// Every bar refreshes each frame, including free ones, so they can finish fading and
			// deactivate.
			healthBars[i].Refresh(this);
		}
	}

	/// <summary>
	/// Takes an enemy and finds or creates a health bar for it.
	/// </summary>
	/// <param name="enemy">    The enemy to which we wish to assign a health bar. </param>
	/// <param name="dontHide"> (optional) whether this health bar should show up even when not visible. </param>
	public void AssignHealthBar(Enemy enemy, bool dontHide = false)
	{
		if (enemy.dontShowHealthBar)
			return;
		int freeBarId = -1;
		// The full scan runs before picking a free bar, so an enemy already shown is never given a
		// second bar; the last free bar found is used.
		for (int i = 0; i < healthBars.Count; i++) {
			if (healthBars[i].Enemy == enemy) {
				return; // Don't do anything if a bar is asigned to this enemy
			}
			if (healthBars[i].Enemy == null) {
				freeBarId = i;
			}
		}
		if (freeBarId >= 0) {
			healthBars[freeBarId].AssignEnemy(enemy, dontHide);
		}
		else {
			// Make a new health bar.
			healthBars.Add(Instantiate(blueprint));
			healthBars.Last().transform.parent = blueprint.transform.parent;
			healthBars.Last().transform.position = blueprint.transform.position;
			healthBars.Last().transform.rotation = blueprint.transform.rotation;
			healthBars.Last().transform.localScale = blueprint.transform.localScale;
			healthBars.Last().AssignEnemy(enemy, dontHide);
		}
	}
}
