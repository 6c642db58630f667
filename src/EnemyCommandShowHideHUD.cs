/*
 * Shows or hides the HUD and finishes at once. The static ShowHideHUD does the work and can be
 * called without an instance. It toggles the UI manager's HUD, pauses boosts while the HUD is
 * hidden, and dispatches aim-view and weapon-visibility events.
 */
using System;
using UnityEngine.SceneManagement;
using UnityHelpers;

/// \ingroup Commands
/// Command used to show or hide the HUD.
[System.Serializable]
public class EnemyCommandShowHideHUD : EnemyCommand
{
    /// Specifies if we hide or show the HUD.
    public bool showHUD = true;

    /// \return "ShowHideHUD" as the Command's name
    public static string CommandName()
    {
        return "ShowHideHUD";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowHideHUD).clone = true;
        (other as EnemyCommandShowHideHUD).showHUD = showHUD;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        ShowHideHUD(showHUD);

        isDone = true;
    }

    public static void ShowHideHUD(bool show)
    {
        // Acts only when more than one scene is loaded. With a single scene it logs an error and
        // changes nothing.
        if (SceneManager.sceneCount > 1)
        {
            if (!show)
            {
                UIManager.Instance.HideHUD();
            }
            else
            {
                UIManager.Instance.ShowHUD();
            }

            // Boosts are paused exactly while the HUD is hidden.
            MonoSingleton<PlayerManager>.instance.boostsArePaused = !show;
            if (show)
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
            DDebug.LogError("UI could have not show or hide properly", LogTags.defaultTag);
        }
    }

    public override void FixedUpdate()
    {
    }
}
