/*
 * Contract for loading a point's left-eye and right-eye textures separately and releasing both
 * sets in one call; the point id tells which point the textures belong to.
 */
using System.Threading;
using UnityEngine;
using UniRx.Async;
using Core.TourBuilder;
using Core.Utils;
namespace Core.TourModules.BinocularModule
{
    public interface IBinocularModuleAssetsProvider
    {
        UniTask<Texture2D[]> GetTexturesForPointLeftEyeAsync(int pointId, CancellationToken cancellationToken = default);
        UniTask<Texture2D[]> GetTexturesForPointRightEyeAsync(int pointId, CancellationToken cancellationToken = default);
        void FreeTextures(int pointId, Texture2D[] leftEye, Texture2D[] rightEye);
    }
}
