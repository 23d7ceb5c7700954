/*
 * Supplies the dollhouse module with its material library and with the textures that library
 * names, both resolved against the MTL URI from the tour metadata. Textures come through the
 * texture accessor and the library text through the string accessor. The text is split into lines
 * and handed to MaterialLibraryImporter, and FreeTexture destroys a texture the caller no longer
 * needs.
 */
using System;
using System.Threading;

using UnityEngine;

using UniRx.Async;
using Core.TourModules.DollhouseModule;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using Core.Utils.ModelImport;

namespace Core.DefaultBehaviours
{
    public class DefaultDollhouseModuleAssetsProvider : IDollhouseModuleAssetsProvider
    {
        private readonly IAccessor<Texture2D> texAsset;
        private readonly IAccessor<string> strAsset;
        private readonly Uri mtlUrl;
        private readonly Uri getMaterialTextureDestination;
        public DefaultDollhouseModuleAssetsProvider(IAccessor<Texture2D> texAsset, IAccessor<string> strAsset, TourMetaData meta)
        {
            this.texAsset = texAsset;
            this.strAsset = strAsset;
            mtlUrl = meta.Mtl;
        }

        public UniTask<Texture2D> GetTextureAsync(string name, CancellationToken cancellationToken)
        {
            // The name is resolved relative to the MTL URI, so with an MTL URI ending in
            // /a/scene.mtl the name tex.png resolves to /a/tex.png; an absolute name replaces the
            // base entirely.
            return texAsset.Get(new Uri(mtlUrl, name), cancellationToken);
        }

        public async UniTask<MaterialLibraryImporter.MaterialLibrary> GetMaterialLibrary(CancellationToken cancellationToken)
        {
            try
            {
                // Splitting only on '\n' leaves any '\r' at the end of each line for the importer
                // to handle.
                var data = (await strAsset.Get(mtlUrl, cancellationToken))
                                        .Split('\n');
                return MaterialLibraryImporter.GetMaterialLibrary(data);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Wraps download and parse failures into one exception, with the cause kept as the
                // inner exception; a cancellation stays one.
                throw new Exception("Getting material library exception", ex);
            }
        }

        public void FreeTexture(Texture2D texture)
        {
            UnityEngine.Object.Destroy(texture);
        }
    }
}
