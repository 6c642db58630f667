/*
 * Drives the game through menus and scenes, then checks that weapon previews are saved as PNG
 * screenshots in the run's data directory and shown as textures. Preview finds a holder's weapon
 * container and returns its screen texture, Shot builds a screenshot's expected path and
 * LoadedWidth reads a saved file back. The tests cover the trial briefing and its reroll, the
 * skins panel's per-skin previews, and the slot icon with and without an earlier screenshot.
 */
using System.IO;
using Galnovia;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The menu weapon preview: GunPrefabLoaderToMenuScript loads the weapon's model and skin, WeaponToScreen renders it once into a saved screenshot and shows it.</summary>
    public class WeaponPreviewTests
    {
        /// <summary>The preview texture that the loader put under the holder (its weapon container's screen).</summary>
        private static UITexture Preview(GameObject holder)
        {
            // Passing true includes inactive children, so a container on a hidden object is still
            // found.
            WeaponContainerScript container = holder.GetComponentInChildren<WeaponContainerScript>(true);
            Assert.True(container != null, "no weapon container under " + holder.name);
            return container.ScreenContainer;
        }

        /// <summary>
        /// Every screenshot sits directly in the data directory as name plus ".png"; a skin named
        /// "x" with "_small" gives DataDir/x_small.png.
        /// </summary>
        private static string Shot(GameRun run, string name) { return Path.Combine(run.DataDir, name + ".png"); }

        [Fact]
        public void TheTrialBriefingShowsTheDrawnWeaponsPreviewAndARerollSwitchesIt()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start(1f, "uzi");
                // Stores the trial timer's saved timestamp as one less than the local time before
                // the mission map's trial is opened.
                PersistentData.SetLong(WeaponTrialMissionTimer.LOCAL_TIMESTAMP_KEY, DailyChallengeController.localTime - 1, true);
                MenuPlay.OpenMission(run, MissionMapScene.TrialButton);
                run.Click(MissionMapScene.StartButton);
                run.Wait(3f);
                Assert.Equal("Harbor", GameRun.ActiveScene);

                InGameWeaponTrialBriefing briefing = Object.FindObjectOfType<InGameWeaponTrialBriefing>();
                WeaponContainerScript container = briefing.weaponIcon.GetComponentInChildren<WeaponContainerScript>(true);
                // The first drawn weapon and skin are kept so that the reroll's result can be
                // compared by reference.
                WeaponItem first = container._weapon;
                WeaponSkin firstSkin = container._skin;
                Assert.Equal(first.LocalizedName, MenuPlay.Text("TrialWeaponName"));
                // Rendered once into the weapon's skin screenshot and its glow, then shown in the briefing.
                Assert.True(container.IsScreenCreated);
                Assert.True(File.Exists(Shot(run, firstSkin.inGameMaterialName)));
                Assert.True(File.Exists(Shot(run, first.itemKey + "_glow")));
                Texture firstTexture = Preview(briefing.weaponIcon.gameObject).mainTexture;
                Assert.NotNull(firstTexture);
                // The briefing preview is 1024 wide, while the skins panel's and the slot's
                // renders are 512.
                Assert.Equal(1024, firstTexture.width);

                run.Click("TrialRerollButton");
                // Waits out the reroll's own length plus half a second, so the container holds the
                // newly drawn weapon.
                run.Wait(MissionMapScene.RerollLength + 0.5f);
                WeaponItem second = container._weapon;
                Assert.NotSame(first, second);
                Assert.Equal(second.LocalizedName, MenuPlay.Text("TrialWeaponName"));
                Assert.True(File.Exists(Shot(run, container._skin.inGameMaterialName)));
                Texture secondTexture = Preview(briefing.weaponIcon.gameObject).mainTexture;
                Assert.NotNull(secondTexture);
                // A different texture object, not the first one drawn over, shows that the preview
                // was replaced.
                Assert.NotSame(firstTexture, secondTexture);
            });
        }

        [Fact]
        public void TheSkinsPanelShowsOnePreviewPerSkinSharingTheWeaponsGlow()
        {
            Isolated.Run(() =>
            {
                GameRun run = ArsenalTests.OpenArsenal(8000f, 60f, "HEAVY");
                run.Click("SkinsButton");
                run.Wait(3f);
                WeaponItem m60 = ArsenalTests.Weapon("m60");
                // One small clamped screenshot per skin, one glow for the gun.
                foreach (WeaponSkin skin in m60.availableSkins)
                    Assert.True(File.Exists(Shot(run, skin.inGameMaterialName + "_small_clamped")), skin.inGameMaterialName);
                Assert.True(File.Exists(Shot(run, "m60_small_clamped_glow")));
                // Exactly one glow file exists across the whole directory, so the skins do not
                // each write their own.
                Assert.Single(Directory.GetFiles(run.DataDir, "*_glow.png"));
                for (int i = 0; i < m60.availableSkins.Length; i++)
                {
                    // The slash makes Find look for a PlaceForWeapon child under the object named
                    // Skin plus the index, such as Skin0.
                    GameObject place = GameObject.Find("Skin" + i + "/PlaceForWeapon");
                    WeaponContainerScript container = place.GetComponentInChildren<WeaponContainerScript>(true);
                    Assert.Same(m60.availableSkins[i], container._skin);
                    Texture shown = Preview(place).mainTexture;
                    Assert.NotNull(shown);
                    Assert.Equal(512, shown.width);
                }
            });
        }

        /// <summary>A screenshot already saved for the weapon's skin is shown as it is; without one the weapon is rendered.</summary>
        [Theory]
        [InlineData(true, 64)]
        [InlineData(false, 512)]
        public void TheSlotIconReusesASavedScreenshotElseRendersOne(bool saved, int width)
        {
            Isolated.Run(() =>
            {
                GameRun run = ArsenalTests.OpenArsenal(8000f, 60f, "HEAVY");
                string skin = PersistentDataAccessors.GetEquippedSkinItem(ArsenalTests.Weapon("uzi")).inGameMaterialName;
                if (saved)
                {
                    // Blank 64 by 32 images stand for earlier screenshots; a 64-wide preview can
                    // only come from these files, since a render is 512 wide.
                    File.WriteAllBytes(Shot(run, skin + "_small"), new Texture2D(64, 32).EncodeToPNG());
                    File.WriteAllBytes(Shot(run, "uzi_small_glow"), new Texture2D(64, 32).EncodeToPNG());
                }
                // Buying the machine gun opens the slot choice: the weapon slot shows the equipped uzi.
                run.Click("MainButton");
                run.Wait(1f);
                ArsenalTests.Confirm(run);
                run.Wait(2f);
                GameObject icon = GameObject.Find("WeaponSlot/Icon");
                // The slot's container must hold the equipped uzi, not the machine gun being
                // bought.
                Assert.Equal("uzi", icon.GetComponentInChildren<WeaponContainerScript>(true)._weapon.itemKey);
                Texture shown = Preview(icon).mainTexture;
                Assert.NotNull(shown);
                Assert.Equal(width, shown.width);
                // The saved file is kept (not rendered over) or written by the render.
                Assert.Equal(width, LoadedWidth(Shot(run, skin + "_small")));
            });
        }

        private static int LoadedWidth(string path)
        {
            // LoadImage resizes the 1 by 1 texture to the PNG's own size, so the width returned is
            // the file's: 64 when the saved file was kept, 512 when a render wrote it.
            Texture2D t = new Texture2D(1, 1);
            t.LoadImage(File.ReadAllBytes(path));
            return t.width;
        }
    }
}
