/*
 * Launches test tours through TestTour and drives the dollhouse, binocular stereo and point audio
 * modules, checking camera positions, layers, materials and sounds as frames pass. Frames.Await
 * runs a transition call, and Frames.Until takes a condition and a description of what it waits
 * for. The MP3 test alone reads its file straight from the test data, without a tour. Each tour is
 * disposed when its test ends, through the using declaration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.TourModules.AudioModule;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using Core.Utils;
using UniRx;
using UnityEngine;
using Xunit;
using State = Core.TourModules.DollhouseModule.DollhouseModule.DollhouseModuleTransactionState;

namespace Tours.Tests
{
    public class CoreModuleTests
    {
        [Fact]
        public void DollhouseThereAndBack()
        {
            using var t = TestTour.Launch(dollhouse: true);
            var doll = t.Tour.GetModule<DollhouseModule>();
            var states = new List<State>();
            doll.TransactionState.Subscribe(states.Add);
            var bounds = t.Tour.GetMeshBoundaries();
            // The expected orbit point is computed before the transition, from the spectator's
            // pose and the tour's mesh bounds, so the camera can be checked against it once the
            // dollhouse is reached.
            var orbit = DollhouseCameraCalculator.GetDollhouseTargetPoint(t.Regular.Spectator.Position,
                t.Regular.Spectator.transform.forward, 60f, 45f, bounds.GetCenterOfCircumscribedSphere(), bounds.GetRadiusOfCircumscribedSphere());
            var renderer = t.Tour.MaterialController.UsualRenderers[0];
            var eye = t.Tour.AttachablesContainer;

            Frames.Await(() => doll.ToDollhouse());

            Assert.Equal(new[] { State.ToRegularEnd, State.ToDollhouseBegin, State.ToDollhouseEnd }, states);
            Assert.True(Vector3.Distance(orbit, eye.position) < 0.01f, $"{eye.position} is not the orbit {orbit}");
            // The Uri is resolved against the Mtl address, so the last segment of that address is
            // replaced by room1.jpg; slot 1 is the material added for the dollhouse.
            Assert.Equal(new Uri(t.Meta.Mtl, "room1.jpg").AbsoluteUri, renderer.sharedMaterials[1].GetTexture("_MainTex").name);

            var start = eye.position;
            t.Tour.Zoom.OnNext(5f);
            // A zoom of 5 must move the eye exactly 2 units, compared to 3 decimal places.
            Assert.Equal(2f, Vector3.Distance(start, eye.position), 3);
            var zoomed = eye.position;
            doll.Pan.OnNext(new Vector2(100f, 0f));
            // A pan of 100 along x must move the eye 1 unit.
            Assert.Equal(1f, Vector3.Distance(zoomed, eye.position), 3);
            var panned = eye.position;
            t.Tour.RotateSpectator.OnNext(new Vector2(100f, 0f));
            // Only a change of position is checked for the rotation, not its amount.
            Assert.NotEqual(panned, eye.position);

            Frames.Await(() => doll.ToRegular());
            // The states are read only after the last one is ToRegularEnd, so the list holds the
            // full return.
            Frames.Until(() => states.Last() == State.ToRegularEnd, "the return to the point");
            Assert.Equal(new[] { State.ToRegularEnd, State.ToDollhouseBegin, State.ToDollhouseEnd, State.ToRegularBegin, State.ToRegularEnd }, states);
            Assert.True(Vector3.Distance(t.Meta.Points[1].Position, eye.position) < 0.01f);
            // Back at a point, the renderer keeps only its first material again.
            Frames.Until(() => renderer.sharedMaterials.Length == 1, "the dollhouse material to go");
        }

        [Fact]
        public void StereoLoadsEachEyesFacesOnItsOwnLayer()
        {
            using var t = TestTour.Launch(headset: true);
            var module = t.Tour.GetModule<BinocularModule>();
            var boxes = module.subspectator.GetComponent<BinocularBoxController>();
            var left = new GameObject("LeftEye").AddComponent<Camera>();
            var right = new GameObject("RightEye").AddComponent<Camera>();
            module.SetEyesCameras(left, right);
            int leftLayer = LayerMask.NameToLayer("binocularLeft"), rightLayer = LayerMask.NameToLayer("binocularRight");

            Assert.Equal(leftLayer, module.subspectator.transform.Find("leftBox").gameObject.layer);
            Assert.Equal(rightLayer, module.subspectator.transform.Find("rightBox").gameObject.layer);
            // Because << binds tighter than &, each test is mask & (1 << layer); for a layer of 8
            // that is bit 256. Each eye must see its own layer and not the other's.
            Assert.True((left.cullingMask & 1 << leftLayer) != 0 && (left.cullingMask & 1 << rightLayer) == 0);
            Assert.True((right.cullingMask & 1 << rightLayer) != 0 && (right.cullingMask & 1 << leftLayer) == 0);

            // Reads the names of the six face textures txA0 to txA5, giving null for a face with
            // no texture.
            string[] Eye(Material m) => Enumerable.Range(0, 6).Select(i => m.GetTexture("txA" + i)?.name).ToArray();
            Frames.Until(() => Eye(boxes.Material.LeftValue)[0] == t.Meta.GetLeftCubemapTexturesPaths(1, 512).First().AbsoluteUri, "the start");
            t.MoveTo(2);
            Frames.Until(() => Eye(boxes.Material.LeftValue)[0] == t.Meta.GetLeftCubemapTexturesPaths(2, 512).First().AbsoluteUri, "the left eye's faces");
            Assert.Equal(t.Meta.GetLeftCubemapTexturesPaths(2, 512).Select(u => u.AbsoluteUri), Eye(boxes.Material.LeftValue));
            Assert.Equal(t.Meta.GetRightCubemapTexturesPaths(2, 512).Select(u => u.AbsoluteUri), Eye(boxes.Material.RightValue));

            var center = module.subspectator.transform;
            // Each eye sits 0.0325 along world x from the subspectator's center, so the two eyes
            // end up 0.065 apart.
            Frames.Until(() => left.transform.position == center.position - Vector3.right * 0.0325f &&
                right.transform.position == center.position + Vector3.right * 0.0325f, "the eyes apart by the separation");
            Assert.True(Vector3.Distance(t.Meta.Points[2].Position, center.position) < 0.01f);
            // The test made these cameras itself, so it destroys them itself.
            UnityEngine.Object.Destroy(left.gameObject);
            UnityEngine.Object.Destroy(right.gameObject);
        }

        [Fact]
        public void PseudoStereoStillMoves()
        {
            using var t = TestTour.Launch(headset: true, stereoAssets: false);
            // With no stereo assets the module runs in pseudo-stereo only, and the move just has
            // to finish without an exception.
            Assert.True(t.Tour.GetModule<BinocularModule>().IsPseudoOnly);
            t.MoveTo(3);
        }

        [Fact]
        public void Mp3LoaderDecodesTheClip()
        {
            var clip = Mp3Loader.Load(new Uri(Path.Combine(TestData.FilesRoot, "tours/1/audio/ambient.mp3")).AbsoluteUri);
            Assert.Equal(1, clip.channels);
            Assert.Equal(44100, clip.frequency);
            // The clip lasts between 1 and 1.1 seconds; at 44100 Hz mono, the 4410 samples below
            // are its first 0.1 seconds.
            Assert.InRange(clip.length, 1f, 1.1f);
            var samples = new float[4410];
            Assert.True(clip.GetData(samples, 0));
            // At least one sample above 0.05 in size shows the decoded start is not silence.
            Assert.Contains(samples, s => Math.Abs(s) > 0.05f);
        }

        [Fact]
        public void PointAudioPlaysLoopsPausesAndMutes()
        {
            using var t = TestTour.Launch(audio: true);
            AudioSource source = null;
            Frames.Until(() => (source = UnityEngine.Object.FindObjectOfType<AudioSource>()) != null && source.isPlaying, "the hall's sound");
            Assert.Equal(0.8f, source.volume, 3);

            var ended = false;
            // ended latches true once the source has stopped, so the condition holds only when it
            // plays again after a stop, which is the loop restarting.
            Frames.Until(() => (ended |= !source.isPlaying) && source.isPlaying, "the looped sound to start again");

            t.MoveTo(3);
            // Moving to point 3 must stop the hall's sound.
            Assert.False(source.isPlaying);

            t.Tour.GetModule<AudioModule>().Mute = true;
            Assert.True(source.mute);
        }
    }
}
