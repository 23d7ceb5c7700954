/*
 * Plays tour 1 of the demo estate in the full scene: launching online and from the offline cache,
 * navigating by click, drag and keys, using the minimap, long jumps through the CamBox's black,
 * and the dollhouse. StartTour is also used by LobbyTests; it opens the tour from its badge and
 * waits until the start point's faces show. Face reads texture "txB0" from the first usual
 * renderer's material, and a non-null value is the sign that a point's faces are loaded. Point1
 * and Point2 lie 3 units apart along x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Gateways.TourLauncher;
using App.Presentation;
using App.Presentation.Minimap;
using App.Violation;
using Core;
using Core.TourModules.DollhouseModule;
using Core.TourModules.RegularModule;
using Domain.Contracts;
using Domain.Entities;
using Domain.UseCases;
using Domain.UseCases.Playing;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tours.Tests
{
    public class PlayTests
    {
        private static readonly Vector3 Point1 = new Vector3(1f, 1.5f, 1f);
        private static readonly Vector3 Point2 = new Vector3(4f, 1.5f, 1f);

        private static Texture Face(ITourObject tour) =>
            tour.MaterialController.UsualRenderers[0].sharedMaterial.GetTexture("txB0");

        /// <summary>
        /// Opens the demo estate and launches its tour from its badge, up to the first point shown.
        /// </summary>
        public static ITourObject StartTour(TestScene scene)
        {
            ITourObject tour = null;
            ((TourLauncher)scene.Get<ITourLauncherService>()).OnTourChanged.Subscribe(t => tour = t);
            scene.Do("click EstateBadge(Clone)");
            Frames.Until(() => scene.Shows("Grid/Header/Title: Demo house") && scene.Shows("Two-storey house"), "the estate's tours");
            // The cached list shows first, then the list from the service: a second again.
            scene.Do("wait 1");
            scene.Do("click TourBadge(Clone)");
            Frames.Until(() => scene.Get<UltimateUiController>().StateIs(UltimateUiController.State.Play), "the tour to open");
            Frames.Until(() => Face(tour) != null && Spectator(tour).Position == Point1, "the start point");
            // With a headset the first move ends when each eye has its faces.
            var stereo = tour.GetModule<Core.TourModules.BinocularModule.BinocularModule>()?.subspectator
                .GetComponent<Core.TourModules.BinocularModule.BinocularBoxController>().Material;
            Frames.Until(() => stereo == null || stereo.LeftValue.GetTexture("txA0") != null, "each eye's first faces");
            EngineLoop.Frame();
            return tour;
        }

        private static Core.TourModules.RegularModule.SimpleRegularSpectator Spectator(ITourObject tour) =>
            tour.GetModule<RegularModule>().Spectator;

        [Fact]
        public void TourLaunchesOnlineAndOfflineAndStops()
        {
            using var scene = new TestScene();
            // The cast to the concrete launcher gives access to OnTourChanged.
            var launcher = (TourLauncher)scene.Get<ITourLauncherService>();
            var manager = scene.Get<ManipulatingManager>();
            var state = scene.Get<ITourStateObservableRepository>();
            var changes = new List<ITourObject>();
            launcher.OnTourChanged.Subscribe(changes.Add);
            var launch = scene.Get<LaunchTourUseCase>();

            var tour = Frames.Await(() => launch.ExecuteAsync(1));
            Assert.Same(tour, changes.Last());
            // tvMap holds entries while a tour plays and is empty after the stop.
            Assert.True(manager.tvMap.Count > 0);
            Assert.Equal(TourPlayingStatus.Playing, state.Get());
            // This run has no headset, so no binocular module is loaded.
            Assert.Null(tour.GetModule<Core.TourModules.BinocularModule.BinocularModule>());
            // A point picked while the tour still moves to its start is gone to next.
            tour.RawPoint.OnNext(Point2);
            Frames.Until(() => Face(tour) != null, "the online faces");
            Frames.Until(() => tour.CurrentTourPoint.Id == 2, "the point picked during the start");

            scene.Get<StopTourUseCase>().Execute();
            // Stopping reports null as the current tour.
            Assert.Null(changes.Last());
            Assert.Equal(0, manager.tvMap.Count);
            Assert.Equal(TourPlayingStatus.NotPlaying, state.Get());

            var queue = scene.Get<QueueCacheTourFiles>();
            // Tour 1 is a demo tour, so it is queued without a token.
            var report = queue.Enqueue(new CacheTourFilesParams { TourId = 1 });
            Frames.Until(() => queue.Get(1) == null, "the download");
            Assert.Equal(CachingReport.CachingReportStatus.Success, report.Status.Value);
            // With the service stopped, the second launch can only use the cache.
            scene.Service.Stop();

            tour = Frames.Await(() => launch.ExecuteAsync(1));
            Assert.Same(tour, changes.Last());
            Assert.True(manager.tvMap.Count > 0);
            Frames.Until(() => Face(tour) != null, "the faces from the cache");
            // A texture name that starts with "file:" shows the faces came from the disk cache.
            Assert.StartsWith("file:", Face(tour).name);
        }

        [Fact]
        public void ClickWalkAndDragMoveAndTurnTheView()
        {
            using var scene = new TestScene();
            var tour = StartTour(scene);
            var spectator = Spectator(tour);

            // A left drag of zero length at (960, 72) acts as a click there, which picks point 2.
            scene.Do("mouse 960 72");
            scene.Do("drag left 0 0");
            Frames.Until(() => tour.CurrentTourPoint.Id == 2 && Vector3.Distance(spectator.Position, Point2) < 0.01f, "the click's move to point 2");

            scene.Do("drag left 1800 0");
            // An 1800-pixel drag turns the view to a yaw of 270°, checked to one decimal place.
            Assert.Equal(270f, spectator.Rotation.eulerAngles.y, 1);

            // slid latches if x is ever strictly between 1.1 and 3.9, that is, the spectator
            // passed through the space between the points instead of jumping.
            var slid = false;
            TypedCommands.Execute("key W");
            Frames.Until(() =>
            {
                slid |= spectator.Position.x > 1.1f && spectator.Position.x < 3.9f;
                return tour.CurrentTourPoint.Id == 1 && Vector3.Distance(spectator.Position, Point1) < 0.01f;
            }, "W's move back to point 1");
            Assert.True(slid);
        }

        [Fact]
        public void MinimapMovesToItsPointAndFollowsTheSpectator()
        {
            using var scene = new TestScene();
            var tour = StartTour(scene);
            var marker = (RectTransform)scene.Find<Marker>("Minimap/Open/Map/Image/Marker").transform;
            // Point 1 at x=1 shows at 50 and point 2 at x=4 at 200, which fits 50 map units per
            // world unit along x.
            Frames.Until(() => marker.anchoredPosition == new Vector2(50f, 100f), "the marker at point 1");

            // The mouse is placed over point 2's spot on the map before the map is clicked.
            scene.Do("mouse 1770 150");
            scene.Do("click Minimap/Open/Map/Image");
            Frames.Until(() => tour.CurrentTourPoint.Id == 2 && Vector2.Distance(marker.anchoredPosition, new Vector2(200f, 100f)) < 0.5f,
                "the move to point 2");

            var image = scene.Find<RawImage>("Minimap/Open/Map/Image");
            // The ground floor's small image shows first; picking Floor 2 switches to its own
            // image.
            Assert.EndsWith("floors/1-small.png", image.texture.name);
            scene.Do("click Floor 2");
            Frames.Until(() => image.texture.name.EndsWith("floors/2-small.png"), "the second floor's image");

            // Another tour's minimap takes the screen clicks over from the first one's.
            var wrapper = scene.Find<MinimapWrapper>("Minimap");
            // The first tour's data source is kept so its clicks can be counted after it is
            // replaced.
            var first = wrapper.DataSource.Value;
            var firstClicks = 0;
            first.Click.Subscribe(_ => firstClicks++);
            // Quitting and starting again gives the minimap a new data source.
            scene.Do("click ButtonsBar/Quit");
            StartTour(scene);
            scene.Do("click Minimap/Open/Map/Image");
            Assert.Equal(0, firstClicks);

            // The second floor's image, loaded after the ground floor was picked again, is not shown.
            var secondFloor = new TaskCompletionSource<Texture2D>();
            var groundFloor = new Texture2D(2, 2);
            // In this data source, floor 2's image waits on secondFloor and every other image
            // returns groundFloor at once.
            wrapper.DataSource.Value = new MinimapDataSource(((TourLauncher)scene.Get<ITourLauncherService>()).CurrentMetaData,
                (uri, _) => uri.AbsolutePath.EndsWith("2-small.png") ? secondFloor.Task : UniTask.FromResult(groundFloor));
            scene.Do("click Floor 2");
            scene.Do("click Ground floor");
            // Floor 2's image arrives after the ground floor was picked again, and it must not
            // replace groundFloor.
            secondFloor.SetResult(new Texture2D(2, 2));
            scene.Do("wait 0.1");
            Assert.Same(groundFloor, image.texture);
        }

        [Fact]
        public void DistantPointIsReachedThroughBlack()
        {
            // A teleport distance of 2, under the 3 between the points, makes every move here a
            // jump.
            using var scene = new TestScene(new Dictionary<string, object> { ["TeleportDistance"] = 2f });
            var tour = StartTour(scene);
            var spectator = Spectator(tour);
            var box = scene.Find<CamBox>("CamBox");
            // Later compared with Unity's == null, which also holds once the texture is destroyed.
            var point1Face = Face(tour);

            // W moves forward to point 2.
            scene.Do("key W");
            Frames.Until(() => tour.CurrentTourPoint.Id == 2 && box.currentState == CamBox.BoxState.Clear, "the jump to point 2");
            // The jump gives the first point's faces back.
            Assert.True(point1Face == null);

            // black latches once the CamBox is Black with alpha above 0.9; slid latches on any
            // position between the points.
            var black = false;
            var slid = false;
            TypedCommands.Execute("key S");
            Frames.Until(() =>
            {
                black |= box.currentState == CamBox.BoxState.Black && box.Alpha > 0.9f;
                slid |= spectator.Position.x > 1.1f && spectator.Position.x < 3.9f;
                return black && tour.CurrentTourPoint.Id == 1 && box.currentState == CamBox.BoxState.Clear;
            }, "the jump back to point 1 through black");
            Assert.False(slid);
            Assert.Equal(Point1, spectator.Position);
            // The CamBox's alpha is back to 0 after the jump.
            Assert.Equal(0f, box.Alpha);
        }

        [Fact]
        public void EnterTogglesTheDollhouseThatTheWheelZoomsAndTheRightDragPans()
        {
            using var scene = new TestScene();
            var tour = StartTour(scene);
            var doll = tour.GetModule<DollhouseModule>();
            // The attachables container's position serves as the eye.
            var eye = tour.AttachablesContainer;

            // The model's textures fail to load once: the view stays as it was, and opens next time.
            var room = System.IO.Path.Combine(scene.Service.Folder, "files", "tours", "1", "room1.jpg");
            var image = System.IO.File.ReadAllBytes(room);
            System.IO.File.Delete(room);
            scene.Do("key Return");
            // One second lets the failed attempt finish before the file is restored and Return is
            // pressed again.
            scene.Do("wait 1");
            System.IO.File.WriteAllBytes(room, image);
            scene.Do("key Return");
            Frames.Until(() => doll.IsInDollhouse, "the dollhouse");
            var orbit = eye.position;
            scene.Do("scroll 1");
            // One scroll step moves the eye 0.4 units, checked to three decimals.
            Assert.Equal(0.4f, Vector3.Distance(orbit, eye.position), 3);
            var zoomed = eye.position;
            scene.Do("drag right 100 0");
            // A right drag of 100 pixels pans the eye by 1 unit.
            Assert.Equal(1f, Vector3.Distance(zoomed, eye.position), 3);

            scene.Do("key Return");
            // On leaving the dollhouse, the test waits for the ToRegularEnd state and then
            // requires the eye back at point 1.
            Frames.Until(() => doll.TransactionState.Value == DollhouseModule.DollhouseModuleTransactionState.ToRegularEnd, "the way back");
            Assert.True(Vector3.Distance(Point1, eye.position) < 0.01f);
        }
    }
}
