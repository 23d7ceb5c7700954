/*
 * Loads the cubemap face textures for each eye at a tour point and destroys them when they are
 * released. The constructor captures the metadata and resolution in two closures that map a point
 * id to the left-eye or right-eye texture URIs. The private Get picks one closure, starts a
 * download for each URI through the texture accessor and awaits them all together, so the result
 * array keeps the order of the URIs the metadata returns.
 */
using System;
using System.Linq;
using System.Threading;

using UnityEngine;

using UniRx.Async;

using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;

using Core.TourModules.BinocularModule;

namespace Core.DefaultBehaviours
{
    public class DefaultBinocularTourAssetsProvider : IBinocularModuleAssetsProvider
    {
        private readonly IAccessor<Texture2D> texAsset;

        /// <summary>
        /// Both evaluators use the resolution fixed at construction, so one provider serves a
        /// single resolution.
        /// </summary>
        private readonly Func<int, System.Collections.Generic.IEnumerable<Uri>> texturesPathsEvaluatorLeftEye;
        private readonly Func<int, System.Collections.Generic.IEnumerable<Uri>> texturesPathsEvaluatorRightEye;

        public DefaultBinocularTourAssetsProvider(TourMetaData meta, IAccessor<Texture2D> texAsset, int resolution)
        {
            this.texAsset = texAsset;
            texturesPathsEvaluatorLeftEye = (point) => meta.GetLeftCubemapTexturesPaths(point, resolution);
            texturesPathsEvaluatorRightEye = (point) => meta.GetRightCubemapTexturesPaths(point, resolution);
        }

        public UniTask<Texture2D[]> GetTexturesForPointLeftEyeAsync(int pointId, CancellationToken cancellationToken)
        {
            return Get(pointId, true, default);
        }
        public UniTask<Texture2D[]> GetTexturesForPointRightEyeAsync(int pointId, CancellationToken cancellationToken)
        {
            return Get(pointId, false, default);
        }
        public void FreeTextures(int pointId, Texture2D[] leftEye, Texture2D[] rightEye)
        {
            Clear(leftEye);
            Clear(rightEye);
            // A null array is skipped, so one eye can be freed without the other; the point id
            // plays no part.
            void Clear(Texture2D[] textures)
            {
                if (textures == null) return;
                foreach (var tex in textures)
                {
                    UnityEngine.Object.Destroy(tex);
                }
            }
        }
        /// <summary>
        /// If any download fails, WhenAll faults and the whole array task fails with it.
        /// </summary>
        private UniTask<Texture2D[]> Get(int pointId, bool isLeft, CancellationToken token = default)
        {
            return (isLeft ? texturesPathsEvaluatorLeftEye : texturesPathsEvaluatorRightEye)(pointId)
                .Select((url) => texAsset.Get(url, token))
                .Pipe(UniTask.WhenAll);
        }
    }
}
