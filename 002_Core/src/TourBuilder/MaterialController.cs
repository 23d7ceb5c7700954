/*
 * Collects the MeshRenderers of a built tour mesh and of its fake objects, switches the fakes on
 * and off together, and hands the renderers to material strategies; disposing destroys the whole
 * mesh container.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Core.TourBuilder
{
    public class MaterialController : IDisposable
    {
        private GameObject meshContainer;
        private GameObject[] fakes;
        public MeshRenderer[] FakesRenderers;
        public MeshRenderer[] UsualRenderers;
        
        /// <summary>
        /// Holds every renderer under the container, fake and usual alike, gathered once at
        /// construction, so renderers added later are not passed to strategies.
        /// </summary>
        private readonly MeshRenderer[] renderers;
        
        public MaterialController(GameObject meshContainer, GameObject[] fakes)
        {
            this.meshContainer = meshContainer;
            this.fakes = fakes;
            
            renderers = meshContainer.GetComponentsInChildren<MeshRenderer>().ToArray();
            FakesRenderers = fakes.Select(fake => fake.GetComponent<MeshRenderer>()).ToArray();
            // A renderer counts as usual when its object name lacks "_fake", the same marker
            // TourMesh uses to set fakes apart.
            UsualRenderers = renderers.Where(renderer => !IsFake(renderer)).ToArray();
        }
        
        public void AddStrategy(IMaterialStrategy strategy)
        {
            // A strategy gets the full array plus this controller, so it can also reach
            // FakesRenderers and UsualRenderers.
            strategy.Provide(renderers, this);
        }

        public static bool IsFake(MeshRenderer renderer)
        {
            return renderer.name.Contains("_fake");
        }

        public void EnableFakes()
        {
            foreach (var fake in fakes)
            {
                fake.SetActive(true);
            }
        }

        public void DisableFakes()
        {
            foreach (var fake in fakes)
            {
                fake.SetActive(false);
            }
        }
        
        public void Dispose()
        {
            UnityEngine.Object.Destroy(meshContainer);
        }
    }
}
