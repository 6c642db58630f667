using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// Saved profile, cloud sync and quit: the purchase listener that syncs the
    /// profile, on the synchro's object kept for the whole run, and the main menu's quit button.
    /// </summary>
    public static class ProfileScene
    {
        /// <summary>The splash scene's synchro object: a bought item or product starts a profile sync.</summary>
        public static void BuildSplash(GameObject synchro)
        {
            Add<ProfileSynchroLauncher>(synchro);
        }

        /// <summary>The main menu's quit button: confirm, sync, quit.</summary>
        public static void BuildMainMenu(Transform uiRoot)
        {
            Scenes.Button<ApplicationQuit>(uiRoot, "QuitButton", "quitHeader", null, true);
        }
    }
}
