/*
 * Wraps a model in a cube that matches the combined bounds of all its child mesh renderers, scaled
 * up by one percent and parented to the model root.
 */
using System.Linq;
using UnityEngine;
namespace Core.TourBuilder.Hacks
{
    public static class ModelWrapper
    {
        public static GameObject Wrap(GameObject root)
        {
            var bounds = root.GetComponentsInChildren<MeshRenderer>()
                .Select(r => r.bounds)
                .ToList();
            var aabb = new Aabb();
            aabb.Recalculate(bounds);
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);

            // Reading .material creates an instance of the renderer's material, and that instance
            // is destroyed here.
            Object.Destroy(go.GetComponent<MeshRenderer>().material);

            go.name = "Wrap (_fake)";
            go.transform.position = aabb.Bounds.center;
            // Position and scale are set in world space before parenting, and assigning
            // transform.parent keeps that world placement.
            go.transform.localScale = aabb.Bounds.size * 1.01f;
            go.transform.parent = root.transform;
            return go;
        }
    }
}
