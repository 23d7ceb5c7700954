/*
 * Contract for fetching the dollhouse material library and the textures it names, both
 * cancellable, and for destroying a texture once it is released.
 */
using System.Threading;

using UnityEngine;


using UniRx.Async;
using Core.Utils.TourMetaDataDeserializing;
using Core.Utils.ModelImport;
using Core.Utils;

namespace Core.TourModules.DollhouseModule
{
    public interface IDollhouseModuleAssetsProvider
    {
        UniTask<Texture2D> GetTextureAsync(string name, CancellationToken cancellationToken = default);
        UniTask<MaterialLibraryImporter.MaterialLibrary> GetMaterialLibrary(CancellationToken cancellationToken = default);
        void FreeTexture(Texture2D texture);
    }
}
