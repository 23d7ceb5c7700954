/*
 * Checks the core tour pieces on their own: metadata deserialization into points, floors and file
 * URIs, OBJ parsing into meshes, and a running tour's moves. The metadata test reads tour 1's JSON
 * from the test data folder, using English and a floor-title fallback. The OBJ test reads the same
 * tour's model file and builds one mesh per object group and material. It then checks that a
 * trimmed variant of the file parses into the same objects. The movement test drives a launched
 * test tour through its RawPoint and MoveTowards streams and steps engine frames until each move
 * lands.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Core.Utils.ModelImport;
using Core.Utils.TourMetaDataDeserializing;
using UniRx.Async;
using UnityEngine;
using Xunit;

namespace Tours.Tests
{
    public class CoreTourTests
    {
        /// <summary>
        /// The lambda supplies a title only for floors that lack one, so floor 2 reads "Floor 2"
        /// below while floor 1 keeps its own title.
        /// </summary>
        private static TourMetaData Meta() =>
            TourMetaDataDeserializer.Execute(TestData.Meta(1), "en", floor => "Floor " + floor, TestData.FilesUri);

        [Fact]
        public void MetadataGivesPointsInUnityAxesFloorsPasswaysAndStart()
        {
            var meta = Meta();

            Assert.Equal("Two-storey house", meta.Title);
            Assert.Equal(new[] { 1, 2, 3 }, meta.Points.Keys.OrderBy(k => k));
            Assert.Equal(new Vector3(4f, 1.5f, 1f), meta.Points[2].Position);
            // Only the yaw is compared, to three decimal places, because euler angles read back
            // from a quaternion carry float error.
            Assert.Equal(90f, meta.Points[2].Rotation.eulerAngles.y, 3);
            Assert.Equal("Kitchen", meta.Points[2].Title);
            // Passways are sorted before comparing, so the order the metadata lists them in does
            // not matter; point 3 links to 4 even though the points' keys are only 1 to 3.
            Assert.Equal(new[] { 2, 3 }, meta.Points[1].Passways.Value.OrderBy(p => p));
            Assert.Equal(new[] { 1, 4 }, meta.Points[3].Passways.Value.OrderBy(p => p));
            Assert.Equal(2, meta.Points[3].FloorId);
            Assert.Equal("Ground floor", meta.Floor[1].Title);
            Assert.Equal("Floor 2", meta.Floor[2].Title);
            // FilesUri ends in a slash, so the relative path is appended under the files folder
            // instead of replacing its last segment.
            Assert.Equal(new Uri(TestData.FilesUri, "tours/1/floors/2.png"), meta.Floor[2].BigImage);
            Assert.Equal(1, meta.StartTourPointId);
            Assert.True(meta.HasDollhouse);
            Assert.Equal(new Uri(TestData.FilesUri, "tours/1/model.obj"), meta.ModelFileUrl);
            // ElementAt(3) picks the fourth face path of point 2's cubemap at size 512, which lies
            // under the 512 folder and carries a query string.
            Assert.Equal(new Uri(TestData.FilesUri, "tours/1/512/2-3.jpg?1"), meta.GetCenterCubemapTexturesPaths(2, 512).ElementAt(3));
        }

        [Fact]
        public void ObjImportGivesMeshesMatchingTheFile()
        {
            // The text is split on '\n' alone; the variant below drops the last element of this
            // split.
            var lines = File.ReadAllText(Path.Combine(TestData.FilesRoot, "tours/1/model.obj")).Split('\n');
            // The parser returns the objects together with the vertex data they index into, and
            // every mesh extracted below shares that data.
            var (objects, vertexData) = ObjParser.ParseObjects(lines);
            // The naming function gives each mesh a name of the form group/material, which yields
            // the names checked next.
            var meshes = objects
                .SelectMany(o => MeshExtractorFromObjects.ExecuteWithDividing(o, vertexData, b => b.ObjectGroup + "/" + b.MaterialName))
                .ToArray();

            Assert.Equal(new[] { "floor1/room1", "floor2/room2" }, meshes.Select(m => m.name));
            var floor = meshes[0];
            // 36 vertices are 12 triangles with 3 unshared vertices each, which fits the box
            // bounds checked below.
            Assert.Equal(36, floor.vertexCount);
            // "f 1/1/1 2/2/1 4/3/1 3/4/1": triangles (1,2,4) and (1,4,3), y and z swapped, winding reversed.
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(6, 0, 0), new Vector3(6, 0, 3), new Vector3(0, 0, 0), new Vector3(0, 0, 3) },
                floor.vertices.Take(3).Concat(floor.vertices.Skip(3).Take(3).Where((_, i) => i != 1)));
            // Each triangle lists its own three vertices backwards, 2,1,0 then 5,4,3, which is the
            // reversed winding.
            Assert.Equal(new[] { 2, 1, 0, 5, 4, 3 }, floor.triangles.Take(6));
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1) },
                floor.uv.Take(6));
            // A centre of (3, 1.5, 1.5) and a size of (6, 3, 3) span a box from the origin to (6,
            // 3, 3).
            Assert.Equal(new Bounds(new Vector3(3, 1.5f, 1.5f), new Vector3(6, 3, 3)), floor.bounds);
            // After the y/z swap, the first vertex's normal points straight up.
            Assert.Equal(Vector3.up, floor.normals[0]);

            // The same file ending on a face line, with a smoothing line before the second group.
            var variant = lines.Take(lines.Length - 1).ToList();
            // IndexOf returns -1 if no line is exactly "g floor2", and Insert would then throw, so
            // the test depends on that exact line.
            variant.Insert(variant.IndexOf("g floor2"), "s off");
            var (variantObjects, _) = ObjParser.ParseObjects(variant.ToArray());
            // Only the group, material and polygon count of each object are compared, so neither
            // change may alter the grouping or the face counts.
            Assert.Equal(objects.Select(o => (o.ObjectGroup, o.MaterialName, o.Polygons.Count)),
                variantObjects.Select(o => (o.ObjectGroup, o.MaterialName, o.Polygons.Count)));
        }

        [Fact]
        public void BuiltTourMovesToTheNearestPointAndAlongADirection()
        {
            using var t = TestTour.Launch();

            // A raw point offset by 0.3 in x and 0.2 in y must resolve to point 2, the nearest
            // point.
            t.Tour.RawPoint.OnNext(t.Meta.Points[2].Position + new Vector3(0.3f, 0.2f, 0f));
            Frames.Until(() => Vector3.Distance(t.Regular.Spectator.Position, t.Meta.Points[2].Position) < 0.01f, "the move to point 2");
            // Half a second of frames after arrival, so the exact x check below sees a settled
            // position.
            Frames.Await(() => UniTask.Delay(TimeSpan.FromSeconds(0.5)));
            Assert.Equal(t.Meta.Points[2].Position.x, t.Regular.Spectator.Position.x);
            Assert.Equal(2, t.Tour.CurrentTourPoint.Id);
            // All six faces in use must be point 2's own faces.
            Assert.Equal(t.Faces(2), Enumerable.Range(0, 6).Select(t.Face));
            Assert.Equal(0, t.Fader.Calls);

            // The direction points mostly along -x, back from point 2 towards point 1.
            t.Tour.MoveTowards.OnNext(new Vector3(-1f, 0.5f, 0.1f));
            Frames.Until(() => t.Tour.CurrentTourPoint.Id == 1 &&
                Vector3.Distance(t.Regular.Spectator.Position, t.Meta.Points[1].Position) < 0.01f, "the move back to point 1");

            // A move that fails in a module (a jump with no fader) ends, and the next move runs.
            t.Regular.fader = null;
            // With a limit of 1, the 3 units between points 1 and 2 make the move a jump, which
            // needs the fader that was just removed.
            t.Regular.teleportationDistance = 1f;
            t.Tour.RawPoint.OnNext(t.Meta.Points[2].Position);
            // The failed move still ends with point 2 as the current point.
            Frames.Until(() => t.Tour.CurrentTourPoint.Id == 2, "the failed jump");
            // Restoring 8, more than the 3-unit gap, makes the next move a plain slide; MoveTo(1)
            // then shows that moves still run.
            t.Regular.teleportationDistance = 8f;
            t.MoveTo(1);
        }
    }
}
