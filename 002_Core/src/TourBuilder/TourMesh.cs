/*
 * Loads the tour's meshes and turns each one into a child object with a filter and a collider
 * under the root, sets the fake meshes apart and fits an Aabb around the rest. Dispose hands the
 * meshes back to the asset provider but leaves the objects in place; MaterialController.Dispose
 * destroys them along with the root.
 */
using System;
using System.Collections.Generic;
using Core.TourBuilder.Hacks;
using UniRx.Async;
using UnityEngine;

namespace Core.TourBuilder
{
    public class TourMesh : IDisposable
    {
        private readonly GameObject _root;
        public List<GameObject> Fakes;
        
        public Aabb Aabb;
        
        private Mesh[] meshes;
        private readonly ITourAssetsProvider assets;

        public TourMesh(GameObject root, ITourAssetsProvider assets)
        {
            _root = root;
            this.assets = assets;
        }

        public GameObject GetRoot()
        {
            return _root;
        }
        
        public async UniTask Build(System.Threading.CancellationToken cancellationToken = default)
        {
            meshes = await assets.GetMeshesAsync(cancellationToken);

            var bounds = new List<Bounds>(meshes.Length);
            Fakes = new List<GameObject>();
            Aabb = new Aabb();
            
            foreach (var mesh in meshes)
            {
                var meshObject = new GameObject(mesh.name);
               
                var meshFilter = meshObject.AddComponent<MeshFilter>();
                meshFilter.mesh = mesh;
                
                var collider = meshObject.AddComponent<MeshCollider>();
                meshObject.transform.parent = _root.transform;

                // Meshes whose names contain "_glass" get no renderer, so they have a collider but
                // are not drawn by this object.
                if (!mesh.name.Contains("_glass"))
                    meshObject.AddComponent<MeshRenderer>();

                // Fakes are kept out of the bounds list, so the Aabb covers only the other
                // geometry. For example, with meshes "wall" and "wall_fake", only the bounds of
                // wall count.
                if (mesh.name.Contains("_fake"))
                {
                    Fakes.Add(meshObject);
                    continue;
                }
                
                // Collider bounds are in world space.
                bounds.Add(collider.bounds);
            }
            
            Aabb.Recalculate(bounds);
            
            var model = ModelWrapper.Wrap(GetRoot());
            // The object returned by ModelWrapper.Wrap for the root is added to Fakes after the
            // bounds are fitted.
            Fakes.Add(model);
        }

        public void Dispose()
        {
            foreach (var mesh in meshes)
            {
                assets.FreeMesh(mesh);
            }

            meshes = null;
            Fakes.Clear();
            Fakes = null;
        }
    }
}
