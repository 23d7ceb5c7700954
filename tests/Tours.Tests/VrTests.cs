/*
 * Tests the program's scene with a simulated headset connected. It covers switching between
 * monitor and headset rigs, each eye's culling and stereo faces, and controller input that moves
 * and turns. It also covers the hand-held minimap and home buttons, hints by hint mode and headset
 * model, and the lock shown while a monitor modal is open. InVr connects a headset, presses F1 and
 * waits until ManipulatingManager reports VR, so tests built on it start in the headset rig.
 */
using System.Collections.Generic;
using System.Linq;
using App.Gateways.TourLauncher;
using App.Gateways.TourLauncher.Vr;
using App.Presentation;
using Core;
using Core.TourModules.BinocularModule;
using Core.TourModules.RegularModule;
using Domain.Entities;
using UnityEngine;
using Xunit;

namespace Tours.Tests
{
    public class VrTests
    {
        /// <summary>
        /// Model connected by default; the hint test connects another model to check that its hints
        /// stay off.
        /// </summary>
        private const string Vive = "Vive MV";

        private static TestScene InVr(Dictionary<string, object> settings = null, bool restart = false, string headset = Vive)
        {
            var scene = new TestScene(settings, restart: restart, headset: headset);
            scene.Do("key F1");
            Frames.Until(() => scene.Get<ManipulatingManager>().IsInVr, "the headset rig");
            return scene;
        }

        [Fact]
        public void HeadsetSwitchesTheRigAndTheTourShowsEachEyeItsFaces()
        {
            using var scene = new TestScene(headset: Vive);
            var manager = scene.Get<ManipulatingManager>();
            // With a headset connected the buttons bar offers the switch between headset and
            // monitor.
            Assert.True(scene.Shows("ButtonsBar/Headset or monitor"));
            scene.Do("click ButtonsBar/Headset or monitor");
            // The switch activates the left eye camera; F1 then switches back, and F1 again
            // returns to the headset before the tour starts.
            Assert.True(manager.IsInVr && manager.left.gameObject.activeSelf);
            scene.Do("key F1");
            Assert.False(manager.IsInVr || manager.left.gameObject.activeSelf);
            scene.Do("key F1");

            var tour = PlayTests.StartTour(scene);
            var stereo = tour.GetModule<BinocularModule>();
            Assert.False(stereo.IsPseudoOnly);
            // Each eye camera must see its own stereo layer and not the other, and the main camera
            // neither; with left on layer 8, for example, bit 1 << 8 = 256 must be set in the left
            // mask only.
            int leftLayer = LayerMask.NameToLayer("binocularLeft"), rightLayer = LayerMask.NameToLayer("binocularRight");
            Assert.True((manager.left.cullingMask & 1 << leftLayer) != 0 && (manager.left.cullingMask & 1 << rightLayer) == 0);
            Assert.True((manager.right.cullingMask & 1 << rightLayer) != 0 && (manager.right.cullingMask & 1 << leftLayer) == 0);
            Assert.True((manager.main.cullingMask & (1 << leftLayer | 1 << rightLayer)) == 0);
            var boxes = stereo.subspectator.GetComponent<BinocularBoxController>();
            // Each eye's material must get its own side's face 0 for point 1.
            Frames.Until(() => boxes.Material.LeftValue.GetTexture("txA0")?.name.Contains("/left/1-0.jpg") == true &&
                boxes.Material.RightValue.GetTexture("txA0")?.name.Contains("/right/1-0.jpg") == true, "each eye's faces");
            // The left eye's rotation must follow the main camera's.
            Assert.Equal(manager.left.transform.rotation, manager.main.transform.rotation);
        }

        [Fact]
        public void TriggerMovesToThePointAimedAtAndTheDPadTurns()
        {
            using var scene = InVr();
            var tour = PlayTests.StartTour(scene);
            var spectator = tour.GetModule<RegularModule>().Spectator;

            // The right trigger moves to the point the right controller aims at, point 2 from the
            // start.
            scene.Do("press right Trigger");
            Frames.Until(() => tour.CurrentTourPoint.Id == 2, "the move to the point aimed at");

            var yaw = spectator.Rotation.eulerAngles.y;
            // Holding the pad right for 30 must raise the spectator's yaw by more than 1 degree.
            scene.Do("press right DPadRight 30");
            Frames.Until(() => spectator.Rotation.eulerAngles.y > yaw + 1f, "the turn");
        }

        [Fact]
        public void GripShowsTheMinimapOnThatHandAndTheHandsButtonsGoHome()
        {
            using var scene = InVr();
            PlayTests.StartTour(scene);
            // true includes inactive children, since the minimap stays hidden until a grip.
            var minimap = scene.Root.GetComponentInChildren<VrMinimapWrapper>(true);
            var manipulator = scene.Find<ManipulatorVR>("VrRig");

            // Given without Do, so the test does not wait for the command to finish before
            // checking for the minimap.
            TypedCommands.Execute("press left Grip 60");
            Frames.Until(() => minimap.gameObject.activeInHierarchy, "the minimap on the left hand");
            Assert.True(minimap.transform.IsChildOf(manipulator.leftCtrl.transform));
            scene.Do("click Chin/Home");
            var ui = scene.Get<UltimateUiController>();
            Assert.True(ui.StateIs(UltimateUiController.State.Lobby));
            Frames.Until(() => !minimap.gameObject.activeSelf, "the minimap to go");
            // The tour's stereo module has given the eyes back.
            var left = scene.Get<ManipulatingManager>().left;
            // Zero means the left eye no longer renders the left stereo layer.
            Assert.Equal(0, left.cullingMask & 1 << LayerMask.NameToLayer("binocularLeft"));

            PlayTests.StartTour(scene);
            // The controller's Back button returns to the lobby as well.
            scene.Do("click ControllerButtons/Back");
            Assert.True(ui.StateIs(UltimateUiController.State.Lobby));
        }

        [Fact]
        public void HintsShowOnEnteringATourAsTheModeSaysAndHideAtTheFirstInput()
        {
            // The right hand's trigger hint; the right hand's first input hides that hand's hints.
            const string hint = "RightController/Model/trigger/attach/TextHint(Clone)/Panel/Text: Press to go there or to press a button";
            // With the default hint mode, hints show once per launch, so the second tour shows
            // none after a second.
            using (var scene = InVr())
            {
                PlayTests.StartTour(scene);
                Frames.Until(() => scene.Shows(hint), "the hints, once per launch");
                scene.Do("press right Grip");
                Frames.Until(() => !scene.Shows(hint), "the right hand's hints to hide");
                scene.Do("click ButtonsBar/Quit");
                PlayTests.StartTour(scene);
                scene.Do("wait 1");
                Assert.False(scene.Shows(hint));
            }
            // HintMode Every shows the hints on each tour entry.
            using (var scene = InVr(new Dictionary<string, object> { ["HintMode"] = "Every" }))
            {
                // Back on the headset with the controllers' models ready, which are lost and loaded again.
                scene.Do("key F1");
                scene.Do("key F1");
                Valve.VR.Headset.Disconnect();
                Valve.VR.Headset.Connect(Vive);
                scene.Do("wait 0.1");
                PlayTests.StartTour(scene);
                Frames.Until(() => scene.Shows(hint), "the hints");
                scene.Do("press right Grip");
                scene.Do("click ButtonsBar/Quit");
                PlayTests.StartTour(scene);
                Frames.Until(() => scene.Shows(hint), "the hints every time");
            }
            // A headset of another make shows no hints, and the first input hides none.
            using (var scene = InVr(headset: "Pico Neo 3"))
            {
                PlayTests.StartTour(scene);
                var exceptions = new List<string>();
                // Only exceptions logged while the grip is pressed are collected; the callback is
                // removed right after so later logs stay out of the list.
                Application.LogCallback log = (message, _, type) => { if (type == LogType.Exception) exceptions.Add(message); };
                Application.logMessageReceived += log;
                scene.Do("press right Grip");
                Application.logMessageReceived -= log;
                Assert.Empty(exceptions);
                Assert.False(scene.Shows(hint));
            }
        }

        [Fact]
        public void ModalOnTheMonitorLocksTheHeadset()
        {
            using var scene = InVr();
            // Text of the lock panel on the headset's front view.
            const string locked = "Front/Vr/LockPanel/Text";
            Assert.False(scene.Shows(locked));
            scene.Do("click ButtonsBar/Settings");
            // Opening settings on the monitor shows the lock, and closing the modal hides it.
            Assert.True(scene.Shows(locked));
            scene.Do("click SettingsModal/Close");
            Assert.False(scene.Shows(locked));
        }
    }
}
