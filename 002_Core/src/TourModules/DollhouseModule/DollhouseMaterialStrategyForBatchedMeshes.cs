/*
 * Loads a material library and its textures, builds one projector-shader material per renderer
 * material name, and fades those materials in and out on top of the renderers' existing materials.
 * PullAssets must run first: it creates the CompositeMaterial, registers a material for each usual
 * renderer whose name yields a material name known to the library, then fetches every referenced
 * texture in parallel and binds them by name. Tween01 appends each renderer's composite material
 * to its shared materials and raises the shared alpha from 0 to 1. Tween10 waits, fades alpha back
 * to 0 while enabling fakes, removes the materials and frees the fetched textures.
 */
using Core.TourBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Utils;
using Core.Utils.ModelImport;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    /// <summary>
    /// Стратегия для позволяющая использовать один алгоритм проекции всего здания, но с
    /// хронением разных материалов и текстур для каждой модели.
    /// Из этого обуславливается разный процесс загрузки текстур.
    /// </summary>
    public class DollhouseMaterialStrategyForBatchedMeshes : IDollhouseMaterialStrategy, IDisposable
    {
        /// <summary>
        /// Length in seconds of both the fade-in and the fade-out.
        /// </summary>
        private const float fractionUvTweenDuration = 0.3f;
        /// <summary>
        /// Tween10 waits this long before fading out: 0.3 + 0.75 = 1.05 seconds.
        /// </summary>
        private const float fractionUvTweenDelay = fractionUvTweenDuration + 0.75f;
        
        private readonly MaterialController materialController;
        private readonly IDollhouseModuleAssetsProvider assets;

        /// <summary>
        /// Created by PullAssets, so Tween01 and Tween10 need PullAssets to have completed first.
        /// </summary>
        public CompositeMaterial compositeMaterial;

        /// <summary>
        /// Holds the fetched textures in the same order as ReferencesToTextures; FreeAssets hands
        /// each back to the provider and nulls the array.
        /// </summary>
        private Texture2D[] textures;

        public DollhouseMaterialStrategyForBatchedMeshes(MaterialController materialController, IDollhouseModuleAssetsProvider dollhouseModuleAssetsProvider)
        {
            this.materialController = materialController;
            assets = dollhouseModuleAssetsProvider;
        }
        
        /// <summary>
        /// The material name is everything after the first '/': "Floor1/Wood" gives "Wood", and
        /// "a/b/c" gives "b/c". A name with no slash gives null, which GetOrCreate turns into no
        /// material.
        /// </summary>
        private static string GetMaterialName(MeshRenderer r)
        {
            var index = r.name.IndexOf('/');
            if (index != -1)
            {
                return r.name.Substring(index + 1); 
            }
            return null;
        }

        public async UniTask PullAssets(CancellationToken cancellationToken)
        {
            // Returns before anything is loaded, leaving compositeMaterial unset.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var mtl = await assets.GetMaterialLibrary(cancellationToken);
            compositeMaterial = new CompositeMaterial(mtl);

            // Renderers with the same material name share one material, because GetOrCreate
            // returns the one already registered.
            foreach (var r in materialController.UsualRenderers)
            {
                compositeMaterial.GetOrCreate(GetMaterialName(r));
            }

            Debug.Log($"Количество референсов на текстуры : {compositeMaterial.ReferencesToTextures.Count()}");

            // All texture requests run at once; WhenAll returns results in input order, and the
            // HashSet is not changed between this enumeration and the Zip below, so names and
            // textures line up.
            var fetchedTextures = await UniTask.WhenAll(compositeMaterial.ReferencesToTextures.Select(name =>
                assets.GetTextureAsync(name, cancellationToken)));

            // Stored before the cancellation check so that FreeAssets can still release these
            // textures if the load was cancelled.
            textures = fetchedTextures;
            
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // ToDictionary cannot hit a duplicate key here, because the names come from a HashSet.
            var textureLib = compositeMaterial.ReferencesToTextures
                .Zip(textures, (name, tex) => new KeyValuePair<string, Texture2D>(name, tex))
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            compositeMaterial.SetTextures(textureLib);
        }

        public async UniTask Tween01(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The materials are added while alpha is still at whatever it was last set to, and the
            // tween then drives it from 0 to 1.
            AttachToRenderers(materialController.UsualRenderers);

            await Utils.Tween.DoInOutCubicFloat(compositeMaterial.SetAlpha, 0, 1, fractionUvTweenDuration,
                cancellationToken);
        }

        public async UniTask Tween10(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // If alpha is already 0, for example after a previous fade-out, it returns without
            // freeing textures.
            if (compositeMaterial.Alpha <= 0)
            {
                return;
            }
            
            await UniTask.Delay(TimeSpan.FromSeconds(fractionUvTweenDelay), cancellationToken: cancellationToken);
            
            // The fade and the fake enabling run together; with a delay of 0 the fakes are enabled
            // as the fade starts.
            await UniTask.WhenAll(
                // а сама грань пойдет на ноль.
                FadeOutAndDetach(cancellationToken),
                EnableFakesAfter(0f, cancellationToken));

            // Reached only when both tasks finish; a cancellation exception skips it, leaving the
            // textures for Dispose to free.
            FreeAssets();

            async UniTask FadeOutAndDetach(CancellationToken token)
            {
                await Utils.Tween.DoInOutCubicFloat(compositeMaterial.SetAlpha, 1, 0, fractionUvTweenDuration,
                    cancellationToken);
                token.ThrowIfCancellationRequested();

                // The materials are removed only after alpha has reached 0, so nothing disappears
                // abruptly.
                DetachFromRenderers(materialController.UsualRenderers);
            }

            async UniTask EnableFakesAfter(float waitTimeInSeconds, CancellationToken token)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(waitTimeInSeconds), cancellationToken: cancellationToken);
                token.ThrowIfCancellationRequested();

                materialController.EnableFakes();
            }
        }

        public void FreeAssets()
        {
            // The null check makes repeated calls, for example Tween10 followed by Dispose, do
            // nothing the second time.
            if (textures == null)
            {
                return;
            }

            foreach (var texture in textures)
            {
                assets.FreeTexture(texture);
            }

            textures = null;
        }

        public void Dispose()
        {
            FreeAssets();
        }

        private void AttachToRenderers(IEnumerable<MeshRenderer> renderers)
        {
            foreach (var r in renderers)
            {
                AddSharedMaterialForRenderer(r);
            }
        }

        private void DetachFromRenderers(IEnumerable<MeshRenderer> renderers)
        {
            foreach (var r in renderers)
            {
                RemoveSharedMaterialForRenderer(r);
            }
        }

        private void RemoveSharedMaterialForRenderer(MeshRenderer renderer)
        {
            // List.Remove deletes only the first matching reference, so one detach undoes one
            // attach.
            ApplyActionToSharedMaterials(renderer, (materials) => materials.Remove(compositeMaterial.Get(GetMaterialName(renderer))));
        }

        private void AddSharedMaterialForRenderer(MeshRenderer renderer)
        {
            ApplyActionToSharedMaterials(renderer, (materials) => materials.Add(compositeMaterial.Get(GetMaterialName(renderer))));
        }

        private static void ApplyActionToSharedMaterials(Renderer r, Action<List<Material>> act)
        {
            List<Material> sharedMaterials = new List<Material>();
            // GetSharedMaterials fills a separate list; changes made by the action reach the
            // renderer only when the array is assigned back below.
            r.GetSharedMaterials(sharedMaterials);
            act(sharedMaterials);
            r.sharedMaterials = sharedMaterials.ToArray();
        }

        /// <summary>
        /// Keeps one material per material name, all using the TextureProjector shader, together
        /// with the distinct texture names they need, and applies one alpha to every material.
        /// </summary>
        public class CompositeMaterial
        {
            private readonly int prop_texture;
            private readonly int prop_alpha;

            private readonly Shader shader;

            /// <summary>
            /// Two materials that use the same texture add one name, so that texture is fetched
            /// once.
            /// </summary>
            private HashSet<string> referencesToTextures;
            private HashSet<Material> materials;
            private readonly MaterialLibraryImporter.MaterialLibrary mtl;
            
            public float Alpha { get; private set; }

            public IEnumerable<string> ReferencesToTextures => referencesToTextures; 

            public CompositeMaterial(MaterialLibraryImporter.MaterialLibrary mtl)
            {
                prop_texture = Shader.PropertyToID("_MainTex");
                prop_alpha = Shader.PropertyToID("_Alpha");
                shader = Shader.Find("Velvovex/TextureProjector");
                this.mtl = mtl;
                
                materials = new HashSet<Material>();
                referencesToTextures = new HashSet<string>();
            }

            public void SetTextures(Dictionary<string, Texture2D> textures)
            {
                foreach (var mat in materials)
                {
                    var textureRef = GetReferenceToTexture(mat.name, mtl);
                    // Each material looks up its texture by its own name; the dictionary indexer
                    // throws if the reference is missing.
                    mat.SetTexture(prop_texture, textures[textureRef]);
                }
            }

            public Material GetOrCreate(string materialName)
            {
                if (string.IsNullOrEmpty(materialName))
                {
                    return null;
                }

                var existingMat = Get(materialName);
                if (existingMat != null)
                {
                    return existingMat;
                }

                var textureRef = GetReferenceToTexture(materialName, mtl);

                // Names that the library does not map to a texture get no material and add no
                // texture reference.
                if (string.IsNullOrEmpty(textureRef))
                {
                    return null;
                }
                var mat = new Material(shader);
                mat.name = materialName;
                
                // Transparent is 3000, so these materials draw in queue 3001, just after the
                // standard transparent queue.
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 1;
                
                materials.Add(mat);
                referencesToTextures.Add(textureRef);

                return mat;
            }

            /// <summary>
            /// Linear search by name over all materials; returns null when none matches.
            /// </summary>
            public Material Get(string materialName)
            {
                foreach (var mat in materials)
                {
                    if (mat.name == materialName)
                    {
                        return mat;
                    }
                }
                return null;
            }

            public void SetAlpha(float value)
            {
                // Alpha keeps the last value written so that Tween10 can tell whether a fade-out
                // is needed.
                Alpha = value;
                foreach (var mat in materials)
                {
                    mat.SetFloat(prop_alpha, value);
                }
            }

            private static string GetReferenceToTexture(string materialName, MaterialLibraryImporter.MaterialLibrary mtl)
            {
                if (!mtl.ContainsKey(materialName))
                {
                    return null;
                }

                return mtl[materialName];
            }
        }
    }
}
