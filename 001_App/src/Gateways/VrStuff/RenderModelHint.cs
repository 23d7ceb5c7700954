/*
 * Shows and hides text hints on named parts of one SteamVR render model. Awake waits for the first
 * successful RenderModelLoaded event for renderModelGameObject and caches the material of its
 * first MeshRenderer. ShowHint and HideHint do nothing until then. ShowHint gives a part a copy of
 * the hint material with the cached texture, a label and a blinker. HideHint removes them and puts
 * the cached material back.
 */
using UnityEngine;
using Valve.VR;

namespace App.Gateways.VrStuff
{
    public class RenderModelHint : MonoBehaviour
    {
        [SerializeField] private GameObject renderModelGameObject;
        [SerializeField] private Material hintMaterial;
        [SerializeField] private TextHint textHintPrefab;
        [SerializeField] private GameObject billTarget;

        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        /// <summary>
        /// One material serves the whole model: HideHint restores this same material on every part,
        /// whatever that part had before.
        /// </summary>
        private Material sharedMaterial;
        public bool ModelIsLoaded { get; private set; }
        private UnityEngine.Events.UnityAction<SteamVR_RenderModel, bool> modelLoaded;

        private void Awake()
        {
            SteamVR_Events.RenderModelLoaded.Listen(modelLoaded = (mdl, b) =>
            {
                if (ModelIsLoaded)
                {
                    return;
                }

                // Events for other models or failed loads leave it false; once it is true, later
                // events are ignored and the cache is never refreshed.
                ModelIsLoaded = b && mdl.gameObject == renderModelGameObject;

                if (!ModelIsLoaded)
                {
                    return;
                }

                var meshRenderer = renderModelGameObject.transform.GetComponentInChildren<MeshRenderer>();

                sharedMaterial = meshRenderer.sharedMaterial;
            });
        }

        private void OnDestroy()
        {
            SteamVR_Events.RenderModelLoaded.Remove(modelLoaded);
        }

        public void ShowHint(string elementKey, string text, Vector3 offset)
        {
            Debug.Log($"@@@ ShowHint {ModelIsLoaded}");
            if (!ModelIsLoaded)
            {
                return;
            }

            var el = renderModelGameObject.transform.Find(elementKey);

            if (el == null)
            {
                return;
            }

            var childMesh = el.GetComponent<MeshRenderer>();

            var material = new Material(hintMaterial);
            material.SetTexture(MainTex, sharedMaterial.GetTexture(MainTex));
            childMesh.material = material;

            // The label is parented to the part's first child, so the part needs one.
            var hint = Instantiate(textHintPrefab, el.GetChild(0).transform);
            hint.Text = text;
            hint.Offset = offset;
            hint.GetComponentInChildren<Billboard>().target = billTarget.transform;

            el.gameObject.AddComponent<HintBlinker>();
        }

        public void HideHint(string elementKey)
        {
            if (!ModelIsLoaded)
            {
                return;
            }

            var el = renderModelGameObject.transform.Find(elementKey);
            
            if (el == null)
            {
                return;
            }
            
            var textHint = el.GetComponentInChildren<TextHint>();

            if (textHint != null)
            {
                Destroy(textHint.gameObject);
            }
                
            var blink = el.GetComponent<HintBlinker>();
            if (blink != null)
            {
                Destroy(blink);
            }
                
            var childMesh = el.GetComponent<MeshRenderer>();
                
            // Destroys the part's own material before the cached shared one is assigned back.
            Destroy(childMesh.material);
            childMesh.material = sharedMaterial;
        }
    }
}
