using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// PvP duel. No menu button, mission or scene that the game loads starts a match: no
    /// code calls AllChallengeMissions.GetPvPMission or dispatches "PvPCommonTargetsDuel.Activate",
    /// and the one caller of MultiplayerMatch.StartQuickPlayGame is the developer screen
    /// MultiplayerTestUi, whose own scene no code loads. The host puts that screen, with the
    /// GooglePlayGamesMultiplayerMatch it drives, in the main menu scene, where the player is signed
    /// in to Play Games: "click FindMatchButton" asks for a quick game once a second.
    /// </summary>
    public static class PvPScene
    {
        public const string RootName = "MultiplayerTest";

        /// <summary>The test screen as its scene holds it: the match object, the status labels, the two players, the shooting range, the bullet template and the find / ready / leave buttons.</summary>
        public static MultiplayerTestUi Build(Transform parent)
        {
            GameObject root = Obj(RootName, parent);
            Add<GooglePlayGamesMultiplayerMatch>(Obj("MultiplayerMatch", root.transform));
            MultiplayerTestUi ui = Add<MultiplayerTestUi>(root);
            ui.host = Obj("HostPlayer", root.transform);
            ui.guest = Obj("GuestPlayer", root.transform);
            ui.shootingRange = Add<Animator>(Obj("ShootingRange", root.transform));
            GameObject bullet = Obj("Bullet", root.transform);
            bullet.SetActive(false);
            Add<MultiplayerTestBullet>(bullet).speed = 20f;
            ui.bullet = bullet;
            ui.uiCamera = Add<Camera>(Obj("MultiplayerCamera", root.transform));
            ui.findMatchButton = Scenes.Button<UIButtonDelegate>(root.transform, "FindMatchButton", "FIND MATCH", null);
            ui.readyButton = Scenes.Button<UIButtonDelegate>(root.transform, "ReadyButton", "READY", null);
            ui.leaveMatchButton = Scenes.Button<UIButtonDelegate>(root.transform, "LeaveMatchButton", "LEAVE MATCH", null);
            return Widgets(ui);
        }
    }
}
