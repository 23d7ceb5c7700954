/*
 * Tests the program's start and lobby by building a fresh TestScene, driving it with typed
 * commands, and checking shown text, resolved controllers, PlayerPrefs and engine flags. Each
 * scene is disposed at the end of its using block, so a test that needs a second scene (a restart
 * or a second update offer) opens it only after the first is gone.
 */
using System.Collections.Generic;
using App.Presentation;
using Core;
using UnityEngine;
using Xunit;

namespace Tours.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Edits service.json in the served copy before the scene starts, so the start reads 1.2.0
        /// as the current version; critical decides whether the modal keeps its Skip button.
        /// </summary>
        private static TestScene WithUpdate(bool critical) => new TestScene(data: service => service.Change("service.json", s =>
        {
            s["version"]["current_version"] = "1.2.0";
            s["version"]["critical"] = critical;
            s["version"]["message"] = "Faster tours";
        }));

        [Fact]
        public void StartOffersTheUpdateToDownloadOrSkipUnlessCritical()
        {
            // A running version of 1.0.0 against the served 1.2.0 is what makes the start offer
            // the update.
            Application.version = "1.0.0";
            using (var scene = WithUpdate(false))
            {
                Frames.Until(() => scene.Shows("UpdateFrame/Message: Faster tours"), "the update modal");
                var opened = new List<string>();
                // Opening the download link is seen only as a log message, so every message is
                // collected and the expected one is looked for among them.
                Application.logMessageReceived += (message, _, _) => opened.Add(message);
                scene.Do("click UpdateFrame/Download");
                Assert.Contains("Application.OpenURL: https://downloads.example/tours-setup.exe", opened);
                scene.Do("click UpdateFrame/Skip");
                Assert.False(scene.Shows("UpdateFrame"));
                // The skipped version is polled over frames rather than checked at once after the
                // click.
                Frames.Until(() => PlayerPrefs.GetString("skip_version") == "1.2.0", "the skipped version to be kept");
            }
            using (var scene = WithUpdate(true))
            {
                Frames.Until(() => scene.Shows("UpdateFrame/Message: Faster tours"), "the critical update modal");
                // A critical update leaves Download as the only choice, so the modal cannot be
                // dismissed.
                Assert.False(scene.Shows("UpdateFrame/Skip"));
            }
        }

        [Fact]
        public void PlayShowsTheTourAndQuitReturnsToTheLobby()
        {
            using var scene = new TestScene();
            PlayTests.StartTour(scene);
            Assert.True(scene.Shows("PlayHeader/Title: Two-storey house"));
            Assert.True(scene.Shows("Minimap/Open/Floors"));
            // While a tour plays, the lobby grid's header is hidden; Quit below brings it back.
            Assert.False(scene.Shows("Grid/Header/Title"));

            scene.Do("click ButtonsBar/Quit");
            Assert.True(scene.Get<UltimateUiController>().StateIs(UltimateUiController.State.Lobby));
            Assert.True(scene.Shows("Grid/Header/Title: Demo house") && scene.Shows("Two-storey house"));
            Assert.False(scene.Shows("PlayHeader"));
            Assert.False(scene.Shows("Minimap/Open"));
        }

        [Fact]
        public void SettingsStayAfterARestart()
        {
            using (var scene = new TestScene())
            {
                scene.Do("click ButtonsBar/Settings");
                scene.Do("type SettingsFrame/TeleportDistance 3.5");
                scene.Do("click Changes/Apply");
            }
            // restart reuses the config file and PlayerPrefs the first scene left, so 3.5 can only
            // come from what Apply saved there.
            using (var scene = new TestScene(restart: true))
            {
                scene.Do("click ButtonsBar/Settings");
                Assert.True(scene.Shows("SettingsFrame/TeleportDistance: 3.5"));
            }
        }

        [Fact]
        public void FullscreenTogglesAndQuitEndsTheProgram()
        {
            using var scene = new TestScene();
            var ui = scene.Get<UltimateUiController>();

            scene.Do("click ButtonsBar/Full screen");
            // Comparing the controller's mode and the engine's flag as one tuple fails the test if
            // a toggle changes only one of them.
            Assert.Equal((UltimateUiController.ScreenMode.Fullscreen, true), (ui.screenMode, Screen.fullScreen));
            scene.Do("click ButtonsBar/Full screen");
            Assert.Equal((UltimateUiController.ScreenMode.Windowed, false), (ui.screenMode, Screen.fullScreen));

            scene.Do("click ButtonsBar/Quit");
            // Quit in the lobby requests the engine loop to end instead of changing state.
            Assert.True(EngineLoop.QuitRequested);
        }
    }
}
