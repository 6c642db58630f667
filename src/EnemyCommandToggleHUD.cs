/*
 * Flips the HUD between shown and hidden and brings player state into line: boosts are paused
 * while the HUD is hidden, and aim view and weapon visibility follow the HUD. It acts only when
 * more than one scene is loaded and otherwise logs an error, and in both cases it finishes at
 * once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Disables and enables the HUD.
/// </summary>
[System.Serializable]
public class EnemyCommandToggleHUD : EnemyCommand
{
	public EnemyCommandToggleHUD()
	{
	}

	public static string CommandName()
	{
		return "ToggleHUD";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		if (SceneManager.sceneCount > 1)
		{
			// state is the HUD state before the flip, so true means the HUD is now being hidden.
			bool state = UIManager.Instance.IsHUDEnabled();

			if(state)
			{
				UIManager.Instance.HideHUD();
			}
			else
			{
				UIManager.Instance.ShowHUD();
			}

			UnityHelpers.MonoSingleton<PlayerManager>.instance.boostsArePaused = state;

			if(!state)
			{
				Evt.Dispatch("enableAimView");
				Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandVisible");
			}
			else
			{
				Evt.Dispatch("disableAimView");
				Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandInvisible");
			}
		}
		else
		{
			DDebug.LogError("UI could have not show or hide properly");
		}

		isDone = true;
	}

	public override void FixedUpdate()
	{
	}
}

public class EnemyCommandToggleHUDHelper : MonoBehaviour {
    public int mask = 0;
}
