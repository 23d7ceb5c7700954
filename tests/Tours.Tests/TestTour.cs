/*
 * Builds the test tour from tour 1's metadata outside the scene, then optionally adds dollhouse,
 * stereo and audio modules. It then runs the tour and waits for the start point's faces. Readiness
 * and moves are detected by comparing the texture names bound to the tour's first renderer with
 * the face URIs the metadata gives for a point. Dispose tears down the tour and destroys its root
 * object, waiting until it is gone.
 */
using System;
using System.Linq;
using Core;
using Core.DefaultBehaviours;
using Core.TourBuilder;
using Core.TourModules.AudioModule;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using Core.TourModules.RegularModule;
using Core.Utils.TourMetaDataDeserializing;
using UniRx.Async;
using UnityEngine;

namespace Tours.Tests
{
    /// <summary>
    /// The test tour built from its files as TourLauncher.Launch builds it, running, at its start
    /// point.
    /// </summary>
    public sealed class TestTour : IDisposable
    {
        /// <summary>
        /// Completes every fade at once and counts both directions, so one fade to black and back
        /// adds 2 to Calls.
        /// </summary>
        public class CountingFader : IFader
        {
            public int Calls;
            public UniTask ToBlack() { Calls++; return UniTask.CompletedTask; }
            public UniTask ToClear() { Calls++; return UniTask.CompletedTask; }
        }

        /// <summary>
        /// Field initializers run in declaration order before Launch uses the instance, so Meta and
        /// Root exist when the builder reads them.
        /// </summary>
        public readonly TourMetaData Meta =
            TourMetaDataDeserializer.Execute(TestData.Meta(1), "en", floor => "Floor " + floor, TestData.FilesUri);
        public readonly Transform Root = new GameObject("Tour").transform;
        public readonly CountingFader Fader = new CountingFader();
        public ITourObject Tour { get; private set; }
        public RegularModule Regular => Tour.GetModule<RegularModule>();

        public static TestTour Launch(bool dollhouse = false, bool headset = false, bool stereoAssets = true, bool audio = false)
        {
            var t = new TestTour();
            var meta = t.Meta;
            // One accessor fills both accessor arguments of every provider built here.
            var accessor = new DefaultAssetAccessor();
            var env = new DefaultTourEnvironment(t.Root);
            var tour = t.Tour = Frames.Await(() => TourBuilder.Build(new DefaultTourDetailsProvider(meta),
                new DefaultTourAssetsProvider(meta, accessor, accessor, 512), env));
            if (dollhouse)
            {
                tour.AddModule(new DollhouseModule(tour, 60f, tour.GetMeshBoundaries(),
                    new DefaultDollhouseModuleAssetsProvider(accessor, accessor, meta), env));
            }
            if (headset)
            {
                var binocular = new BinocularModule(tour, env, "binocularLeft", "binocularRight",
                    stereoAssets ? new DefaultBinocularTourAssetsProvider(meta, accessor, 512) : null);
                tour.AddModule(binocular);
                binocular.SetSeparation(0.065f);
            }
            if (audio)
            {
                tour.AddModule(new AudioModule(meta.Audio, new DefaultAudioModuleAssetsProvider(accessor)));
            }
            // Teleport distance and the counting fader are set on the regular module before Run.
            t.Regular.teleportationDistance = 8f;
            t.Regular.fader = t.Fader;
            tour.Run();
            // Launch returns only once face 0 shows the first face URI of point 1, which serves as
            // the start point here.
            Frames.Until(() => t.Face(0) == t.Faces(1)[0], "the start point's faces");
            return t;
        }

        /// <summary>
        /// Name of texture txB{i} on the first usual renderer, or null while unset; once loaded it
        /// equals the face's absolute URI.
        /// </summary>
        public string Face(int i) => Tour.MaterialController.UsualRenderers[0].sharedMaterial.GetTexture("txB" + i)?.name;

        /// <summary>
        /// Absolute URIs of a point's center cubemap at size 512, the same size the assets provider
        /// was built with.
        /// </summary>
        public string[] Faces(int point) => Meta.GetCenterCubemapTexturesPaths(point, 512).Select(u => u.AbsoluteUri).ToArray();

        public void MoveTo(int point)
        {
            // Pushes the point's position as a raw position, then waits for the point id, the
            // first face and a spectator within 0.01 of the target all to agree.
            Tour.RawPoint.OnNext(Meta.Points[point].Position);
            Frames.Until(() => Tour.CurrentTourPoint.Id == point && Face(0) == Faces(point)[0] &&
                Vector3.Distance(Regular.Spectator.Position, Meta.Points[point].Position) < 0.01f, "the move to point " + point);
        }

        public void Dispose()
        {
            Tour.Dispose();
            UnityEngine.Object.Destroy(Root.gameObject);
            Frames.Until(() => Root == null, "the tour's objects to go");
        }
    }
}
