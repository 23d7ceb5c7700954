/*
 * Turns parsed OBJ polygons into Unity meshes. ExecuteWithDividing fan-triangulates every
 * non-triangle polygon of one object, splits the triangles into batches of up to 16000, and hands
 * each batch to MakeMesh. MakeMesh gives every triangle corner its own vertex and reverses the
 * winding before building the mesh. Vertex and UV indices are 1-based positions into the shared
 * VertexDataBuffer.
 */
namespace Core.Utils.ModelImport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public static class MeshExtractorFromObjects
    {
        /// <summary>
        /// Each triangle gets three new vertices and none are shared, so index i points to vertex
        /// i: two triangles give six vertices and indices 0..5 before RevertTriangles reorders
        /// them. Because no corners are shared, RecalculateNormals yields one normal per face.
        /// </summary>
        public static Mesh MakeMesh(List<Polygon> triangles, VertexDataBuffer vertexDataBuffer, string name)
        {
            var points = new Vector3[triangles.Count * 3];
            var texCoords = new Vector2[triangles.Count * 3];
            var pointIndices = new int[triangles.Count * 3];

            // If any polygon has UVs, every polygon is read as having them; a polygon with a null
            // Vt then fails inside the try, and the exception is logged and rethrown.
            var hasTextures = triangles.Any(polygon => polygon.HasTexCoords);

            var vertexCounter = 0;
            var indexCounter = 0;
            foreach (var triangle in triangles)
            {
                for (var k = 0; k < 3; k++)
                {
                    var pointIdx = triangle.V[k]; //Индекс вершины
                    // OBJ indices start at 1, hence the -1.
                    points[vertexCounter] = vertexDataBuffer.Vertex[pointIdx - 1];

                    if (hasTextures)
                    {
                        try
                        {
                            var texCoordsIdx = triangle.Vt[k];
                            texCoords[vertexCounter] = vertexDataBuffer.TexCoord[texCoordsIdx - 1];
                        }
                        catch (Exception)
                        {
                            Debug.Log("Кто-то наебал с uv");
                            throw;
                        }
                    }

                    pointIndices[indexCounter] = vertexCounter;
                    indexCounter++;
                    vertexCounter++;
                }
            }

            // Runs after all indices are written and reverses each triangle's winding in place.
            MeshExtractorFromObjectsUtils.RevertTriangles(pointIndices);

            var mesh = new Mesh { name = name };
            mesh.Clear(false);

            mesh.vertices = points;
            mesh.triangles = pointIndices;

            // Without UVs the mesh gets no uv channel at all.
            if (hasTextures)
            {
                mesh.uv = texCoords;
            }

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Lazy: nothing is triangulated until the result is enumerated, and each enumeration
        /// repeats the work. Polygons is read, not dequeued, and every mesh of the object gets the
        /// same name from evalMeshName.
        /// </summary>
        public static IEnumerable<Mesh> ExecuteWithDividing(ObjectDataBuffer objectData, VertexDataBuffer vertexDataBuffer,
            Func<ObjectDataBuffer, string> evalMeshName)
        {
            var triangles = new List<Polygon>();
            foreach (var polygon in objectData.Polygons)
            {
                if (polygon.IsTriangle)
                {
                    triangles.Add(polygon);
                }
                else
                {
                    var triangulated = MeshExtractorFromObjectsUtils.TriangulateConvex(polygon);
                    triangles.AddRange(triangulated);
                }
            }

            // A batch of 16000 triangles makes at most 48000 vertices per mesh. ToList drains each
            // batch before the next one is requested, which Batch requires.
            foreach (var batch in triangles.Batch(16000))
            {
                yield return MakeMesh(batch.ToList(), vertexDataBuffer, evalMeshName(objectData));
            }
        }
    }
    
    internal static class BatchExtension
    {
        /// <summary>
        /// Chunks share one enumerator, so each chunk must be fully enumerated before the next is
        /// requested. Otherwise the next chunk starts wherever the previous one stopped reading.
        /// Example: items 1..5 with size 2 give [1,2], [3,4], [5]. batchSize - 1 is passed because
        /// the first element of a chunk is already Current.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
        {
            using (var enumerator = source.GetEnumerator())
                while (enumerator.MoveNext())
                    yield return YieldBatchElements(enumerator, batchSize - 1);
        }

        static IEnumerable<T> YieldBatchElements<T>(IEnumerator<T> source, int batchSize)
        {
            yield return source.Current;
            for (var i = 0; i < batchSize && source.MoveNext(); i++)
                yield return source.Current;
        }
    }

    public static class MeshExtractorFromObjectsUtils
    {
        //Превращает выпуклые полигонами на треугольники (это всё ещё полигоны)
        public static IEnumerable<Polygon> TriangulateConvex(Polygon polygon)
        {
            // Fans from the first corner: a pentagon a,b,c,d,e gives (a,b,c), (a,c,d), (a,d,e), so
            // n corners give n-2 triangles, and fewer than three corners give none.
            for (var i = 2; i < polygon.V.Length; i++)
            {
                var firstFaceIdx = polygon.V[0];
                var secondFaceIdx = polygon.V[i - 1];
                var thirdFaceIdx = polygon.V[i];

                if (polygon.HasTexCoords)
                {
                    var firstUvIdx = polygon.Vt[0];
                    var secondUvIdx = polygon.Vt[i - 1];
                    var thirdUvIdx = polygon.Vt[i];

                    yield return new Polygon(new[] { firstFaceIdx, secondFaceIdx, thirdFaceIdx },
                        new[] { firstUvIdx, secondUvIdx, thirdUvIdx });
                }
                else
                {
                    yield return new Polygon(new[] { firstFaceIdx, secondFaceIdx, thirdFaceIdx });
                }
            }
        }

        public static void RevertTriangles(int[] triangles)
        {
            // Example: [0,1,2,3,4,5] becomes [2,1,0,5,4,3]; a trailing group of fewer than three
            // entries is left alone.
            for (var j = 0; j < triangles.Length - 2; j += 3)
            {
                var temp = triangles[j];
                triangles[j] = triangles[j + 2];
                triangles[j + 2] = temp;
            }
        }
    }
}
