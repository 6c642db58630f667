using System.Collections.Generic;
using System.IO;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Menu navigation: UIMap, UINode, UIMapButton, UIMapBackButton, MenuHubController, BackButtonManager.</summary>
    public class MenuNavigationTests
    {
        private static readonly string[] Views = { "mainScreen", "missionsSetSelection", "overview", "overviewStats" };

        /// <summary>The host's input lines, one after the other; what the host answered.</summary>
        private static string Type(params string[] lines)
        {
            StringWriter output = new StringWriter();
            foreach (string line in lines) Program.Command(line, output);
            return output.ToString();
        }

        /// <summary>The views shown now, in the order of Views.</summary>
        private static string Shown()
        {
            List<string> shown = new List<string>();
            foreach (string v in Views)
                if (Program.FindActive(v + "View") != null) shown.Add(v);
            return string.Join(",", shown);
        }

        private static bool Highlighted(string button)
        {
            foreach (UIButtonDelegate b in MenuHubController.MenuButtons)
                if (b.name == button) return b.GetComponent<UISelectSprite>().highlight.enabled;
            throw new System.ArgumentException("no hub button " + button);
        }

        [Fact]
        public void HubButtonsShowTheirNodeAndHideTheOthersAndBackReturnsAlongTheHistory()
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                UIMap map = MonoSingleton<UIMap>.instance;
                Assert.Equal("mainScreen", map.CurrentView);
                Assert.Equal("mainScreen", Shown());
                Assert.Null(Program.FindActive("HubButtons"));

                // The hub opens, its button shows the node, and the hub closes once its animation ends.
                Type("click MenuButton");
                Assert.NotNull(Program.FindActive("HubButtons"));
                Type("click Hub_overview", "wait 1.5");
                Assert.Equal("overview", map.CurrentView);
                Assert.Equal("overview", Shown());
                Assert.Null(Program.FindActive("HubButtons"));

                // A child node keeps its parent's view on.
                Type("click StatsButton");
                Assert.Equal("overview,overviewStats", Shown());

                Type("click MenuButton", "click Hub_missionsSetSelection", "wait 1.5");
                Assert.Equal("missionsSetSelection", Shown());
                Assert.True(Highlighted("Hub_missionsSetSelection"));
                Assert.False(Highlighted("Hub_overview"));

                // Back walks the history the other way: the child node, its parent, the first view.
                Type("click MapBackButton");
                Assert.Equal("overview,overviewStats", Shown());
                Type("click MapBackButton");
                Assert.Equal("overview", Shown());
                // The device's back key goes back too, and closes an open hub.
                Type("back");
                Assert.Equal("mainScreen", Shown());
                Assert.Equal("mainScreen", map.CurrentView);
                Type("click MenuButton", "back", "wait 1.5");
                Assert.Null(Program.FindActive("HubButtons"));
            });
        }

        public static IEnumerable<object[]> Walks()
        {
            // An empty history goes back to the main screen.
            yield return new object[] { new[] { "click MapBackButton" }, "mainScreen" };
            // A disabled map button does nothing.
            yield return new object[] { new[] { "click MenuButton", "click Hub_lockedOverview", "wait 1.5" }, "mainScreen" };
            // A view is not entered twice: showing the shown view adds no history.
            yield return new object[] { new[] { "click MenuButton", "click Hub_overview", "wait 1.5", "click MenuButton", "click Hub_overview", "wait 1.5", "click MapBackButton" }, "mainScreen" };
            // The previous-view button goes to the view before the current one in BackButtonManager's list.
            yield return new object[] { new[] { "click MenuButton", "click Hub_missionsSetSelection", "wait 1.5", "click MenuButton", "click Hub_overview", "wait 1.5", "click PreviousViewButton" }, "missionsSetSelection" };
            // Pressed again, it goes further back, not to the view just left.
            yield return new object[] { new[] { "click MenuButton", "click Hub_missionsSetSelection", "wait 1.5", "click MenuButton", "click Hub_overview", "wait 1.5", "click PreviousViewButton", "wait 0.5", "click PreviousViewButton", "wait 0.5" }, "mainScreen" };
            // The menu button closes an open hub: its buttons cannot be clicked any more.
            yield return new object[] { new[] { "click MenuButton", "click MenuButton", "wait 1.5", "click Hub_overview" }, "mainScreen" };
        }

        [Theory]
        [MemberData(nameof(Walks))]
        public void AWalkThroughTheMenuEndsOnItsView(string[] lines, string view)
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                Type(lines);
                Assert.Equal(view, MonoSingleton<UIMap>.instance.CurrentView);
                Assert.Equal(view, Shown());
            });
        }

        /// <summary>The main screen is a top-level node: the current view's parent reads as unknown.</summary>
        [Fact]
        public void ATopLevelViewsParentIsUnknown()
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                UIMap map = MonoSingleton<UIMap>.instance;
                Assert.Equal("mainScreen", map.CurrentView);
                Assert.Equal("unknown", map.CurrentViewParent);
            });
        }

        /// <summary>
        /// The views' fades are actions: one started and aborted within another action's step (a
        /// Call, as a transition's callback) is gone from the manager after the frame.
        /// </summary>
        [Fact]
        public void AnActionStartedAndAbortedWithinAnotherActionsStepIsNotLeftRunning()
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                DelayTime delay = null;
                Frames.OnMainThread(() => new Call(() => { delay = new DelayTime(5f); delay.Start(); delay.Abort(); }).Start());
                Frames.Frame(1f / 30f);
                bool registered = true;
                Frames.OnMainThread(() => registered = ActionManager.removeAction(delay));
                Assert.NotNull(delay);
                Assert.False(registered);
            });
        }

        /// <summary>
        /// A view with the fade transition that is turned off and on again (its parent view hidden
        /// and shown at once) while it fades out fades back in and stays shown.
        /// </summary>
        [Fact]
        public void AFadingViewTurnedOffAndOnDuringItsFadeOutFadesBackInAndStaysShown()
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                GameObject view = null;
                UIGenericInOut inOut = null;
                Frames.OnMainThread(() => inOut = (view = new GameObject("FadingView")).AddComponent<UIGenericInOut>());
                Frames.Run(1.5f);
                Assert.Equal(1f, view.GetComponent<UIWidget>().alpha, 3);

                Frames.OnMainThread(() => inOut.Hide());
                Frames.Frame(0.05f);
                Frames.OnMainThread(() => { view.SetActive(false); view.SetActive(true); });
                Frames.Run(1.5f);
                Assert.True(view.activeSelf);
                Assert.Equal(1f, view.GetComponent<UIWidget>().alpha, 3);
            });
        }

        /// <summary>
        /// A widget with a delayed impact that is turned off and on again within the delay (its
        /// scale zeroed meanwhile) slams in to its own scale once the delay and the impact pass.
        /// </summary>
        [Fact]
        public void ADelayedImpactTurnedOffAndOnWithinItsDelayEndsAtItsOwnScale()
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                GameObject go = null;
                Frames.OnMainThread(() =>
                {
                    go = new GameObject("ImpactWidget");
                    go.SetActive(false);
                    go.transform.localScale = new Vector3(2f, 2f, 2f);
                    go.AddComponent<UISpriteImpact>().onEnableDelay = 0.5f;
                    go.SetActive(true);
                });
                Frames.Frame(1f / 30f);
                Frames.OnMainThread(() => { go.SetActive(false); go.SetActive(true); });
                Frames.Run(1f);
                Assert.Equal(2f, go.transform.localScale.x, 3);
            });
        }

        /// <summary>
        /// A text with the infinity symbol set to the infinity key before its Start still shows the
        /// infinity object, with a blank label, once Start re-applies the text.
        /// </summary>
        [Fact]
        public void ATextSetToTheInfinityKeyBeforeStartKeepsShowingTheInfinityObject()
        {
            Isolated.Run(() =>
            {
                ProfileRun.StartInMenu();
                GameObject go = null, infinity = null;
                Frames.OnMainThread(() =>
                {
                    (go = new GameObject("InfinityText")).AddComponent<UILabel>();
                    UIText text = go.AddComponent<UIText>();
                    text.infinity = true;
                    text.infinityObject = infinity = new GameObject("InfinityIcon");
                    text.infinityKey = "infinity";
                    text.text = "infinity";
                });
                Frames.Frame(1f / 30f);
                Assert.True(infinity.activeSelf);
                Assert.Equal("", go.GetComponent<UILabel>().text);
            });
        }
    }
}
