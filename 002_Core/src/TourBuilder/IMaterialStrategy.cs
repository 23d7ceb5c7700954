/*
 * Strategy that assigns materials to a set of mesh renderers together with a MaterialController.
 */
using UnityEngine;
using UnityEngine.Rendering;
namespace Core.TourBuilder
{
    public interface IMaterialStrategy
    {
        void Provide(MeshRenderer[] renderers, MaterialController matController);
    }
}
