/*
 * Contract for loading the tour model's meshes and each point's textures asynchronously, with
 * paired Free methods that release what the Get methods produced.
 */
using System.Threading;

using UnityEngine;

using UniRx.Async;
using Core.TourModules;

namespace Core
{
    public interface ITourAssetsProvider
    {
        UniTask<Mesh[]> GetMeshesAsync(CancellationToken cancellationToken = default);
        UniTask<Texture2D[]> GetTexturesForPointAsync(int pointId, CancellationToken cancellationToken = default);
        void FreeTextures(int pointId, Texture2D[] textures);
        void FreeMesh(Mesh mesh);
    }
}
