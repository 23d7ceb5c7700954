/*
 * Builds two cube boxes under this component's own transform, one per eye, and keeps them at the
 * eye camera positions. InitForTrueBinocular makes the shared BinocularMaterial, puts each box on
 * its own layer with that eye's material, and sets hasBoxes. From then on, each frame copies the
 * two eye positions from Subspectator to the boxes and passes them on to the material. EnableBoxes
 * and DisableBoxes read the box objects, so InitForTrueBinocular must run before them. OnDestroy
 * releases the materials only when boxes were created.
 */
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularBoxController : MonoBehaviour
    {
        /// <summary>
        /// Set only by InitForTrueBinocular; it guards Update and OnDestroy, which otherwise would
        /// reach fields that are still unassigned.
        /// </summary>
        private bool hasBoxes;
        private Transform leftBox;
        private Transform rightBox;
        private GameObject leftBoxObject;
        private GameObject rightBoxObject;

        public BinocularMaterial Material { get; private set; } = null!;
        /// <summary>
        /// The setter must run before the first Update after InitForTrueBinocular, because Update
        /// reads it without a null check.
        /// </summary>
        public BinocularSubSpectator Subspectator { private get; set; } = null!;

        public void InitForTrueBinocular(string leftBoxLayer, string rightBoxLayer)
        {
            Material = new BinocularMaterial();
            // NameToLayer turns each layer name into the index that CreateBox then assigns to the
            // box.
            leftBoxObject = CreateBox("leftBox", transform, Material.LeftValue, LayerMask.NameToLayer(leftBoxLayer));
            leftBox = leftBoxObject.transform;
            rightBoxObject = CreateBox("rightBox", transform, Material.RightValue, LayerMask.NameToLayer(rightBoxLayer));
            rightBox = rightBoxObject.transform;
            hasBoxes = true;
        }

        public void DisableBoxes()
        {
            leftBoxObject.SetActive(false);
            rightBoxObject.SetActive(false);
        }

        public void EnableBoxes()
        {
            leftBoxObject.SetActive(true);
            rightBoxObject.SetActive(true);
        }

        private void Update()
        {
            if (!hasBoxes) return;
            // Eye transforms exist only between SetEyes and the disposal of its result, so the
            // boxes stay where they are while no eyes are set.
            if (!Subspectator.HasEyes) return;
            leftBox.position = Subspectator.tleft.position;
            rightBox.position = Subspectator.tright.position;
            // Reads positions back from the boxes after moving them, so the material gets exactly
            // the eye camera positions set just above.
            Material.UpdatePosition(leftBox.position, rightBox.position);
        }

        private void OnDestroy()
        {
            if (hasBoxes)
            {
                Material.Dispose();
            }
        }

        /// <summary>
        /// The primitive's collider is destroyed, so the box never takes part in physics or
        /// raycasts. Scale 5 turns the unit cube into a box with 5-unit sides around the eye.
        /// </summary>
        private static GameObject CreateBox(string name, Transform parent, Material material, LayerMask layer)
        {
            var boxObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            boxObject.name = name;
            boxObject.transform.parent = parent;
            Destroy(boxObject.GetComponent<Collider>());
            boxObject.GetComponent<MeshRenderer>().material = material;
            boxObject.gameObject.layer = layer;
            boxObject.transform.localScale = Vector3.one * 5;
            return boxObject;
        }
    }
}
