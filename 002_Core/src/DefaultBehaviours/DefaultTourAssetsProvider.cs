/*
 * Provides the main tour model as meshes and the centre cubemap textures for each point, and
 * destroys both on release. GetMeshesAsync downloads the model text, splits it into lines, parses
 * it with ObjParser into object buffers plus shared vertex data, and turns each buffer into one or
 * more meshes, which are joined into a single array. Texture URIs come from a closure over the
 * metadata and resolution, and all downloads for a point run concurrently.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using UniRx.Async;

using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using Core.Utils.ModelImport;
namespace Core.DefaultBehaviours
{
    public class DefaultTourAssetsProvider : ITourAssetsProvider
    {
        private readonly Uri modelFilePath;
        private readonly IAccessor<string> strAsset;
        private readonly IAccessor<Texture2D> texAsset;
        private readonly Func<int, IEnumerable<Uri>> texturesPathsEvaluator;
        public DefaultTourAssetsProvider(TourMetaData meta, IAccessor<Texture2D> texAsset, IAccessor<string> strAsset, int resolution)
        {
            modelFilePath = meta.ModelFileUrl;
            this.texAsset = texAsset;
            this.strAsset = strAsset;
            texturesPathsEvaluator = point => meta.GetCenterCubemapTexturesPaths(point, resolution);
        }

        /// <summary>
        /// Names each mesh after its object group, adding the material after a slash when one is
        /// set: group Wall with material Brick gives Wall/Brick, and with no material just Wall.
        /// </summary>
        private static string EvaluateMeshName(ObjectDataBuffer objectData)
        {
            return string.IsNullOrEmpty(objectData.MaterialName)
                    ? objectData.ObjectGroup
                    : objectData.ObjectGroup + "/" + objectData.MaterialName;
        }
        public async UniTask<Mesh[]> GetMeshesAsync(CancellationToken cancellationToken = default)
        {
            var data = await strAsset.Get(modelFilePath, cancellationToken);
            // Null or empty model text is rejected before any parsing.
            if (string.IsNullOrEmpty(data))
            {
                throw new Exception("GetMeshesAsync :: Получена null или пустая строка данных модели");
            }
            var lines = data.Split('\n');
            // Cancellation is checked between steps because neither the split nor the parser
            // receives the token.
            cancellationToken.ThrowIfCancellationRequested();
            var (objectsData, vertexData) = await ObjParser.ParseObjectsAsync(lines);
            cancellationToken.ThrowIfCancellationRequested();
            // Aggregate has no seed, so zero parsed objects makes this throw
            // InvalidOperationException.
            return objectsData
                .Select(buffer => MeshExtractorFromObjects.ExecuteWithDividing(buffer, vertexData, EvaluateMeshName))
                .Aggregate((a, b) => a.Concat(b))
                .ToArray();
        }
        public UniTask<Texture2D[]> GetTexturesForPointAsync(int pointId, CancellationToken cancellationToken)
        {
            return texturesPathsEvaluator(pointId)
                    .Select((url) => texAsset.Get(url, cancellationToken: cancellationToken))
                    .Pipe(UniTask.WhenAll);
        }
        public void FreeTextures(int pointId, Texture2D[] textures)
        {
            // A null array is ignored, and the point id is not used.
            if (textures == null) return;
            foreach (var tex in textures)
            {
                UnityEngine.Object.Destroy(tex);
            }
        }
        public void FreeMesh(Mesh mesh)
        {
            GameObject.Destroy(mesh);
        }
    }
}
