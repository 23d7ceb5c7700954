/*
 * Highlights and labels named parts of a controller model, and undoes both. Show gives a part's
 * renderer a copy of the hint material that carries the part's texture. It parks the original
 * material in a MaterialHolder, attaches a text label and a blinker. Hide removes the label and
 * blinker and puts the parked material back.
 */
using Domain.Entities;
using UnityEngine;
using Valve.VR;

namespace App.Gateways.VrStuff.Hints
{
    public class HintShowAndHide : MonoBehaviour
    {
        [SerializeField] private Material hintMaterial;
        [SerializeField] private TextHint textHintPrefab;
        [SerializeField] private GameObject billTarget;

        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        
        public void Show(Hint hint, Transform hintableObject)
        {
            // Transform.Find looks the key up as a child name or path under the model; a missing
            // part is only logged.
            var el = hintableObject.Find(hint.key);
            
            if (el == null)
            {
                Debug.Log(hint.key + " не найден для " + hintableObject.name);
                return;
            }
            
            var childMesh = el.GetComponent<MeshRenderer>();

            var material = new Material(hintMaterial);
            // The texture is read through sharedMaterial, so the original material is neither
            // instanced nor changed.
            material.SetTexture(MainTex, childMesh.sharedMaterial.GetTexture(MainTex));

            el.gameObject.AddComponent<MaterialHolder>().material = childMesh.sharedMaterial;
            childMesh.material = material;
            
            // The label goes under the part's first child, so each hinted part needs at least one
            // child.
            var textHint = Instantiate(textHintPrefab, el.GetChild(0).transform);
            textHint.Text = Localization.Localized(hint.Message);
            textHint.Offset = hint.Offset;
            textHint.GetComponentInChildren<Billboard>().target = billTarget.transform;

            el.gameObject.AddComponent<HintBlinker>();
        }

        public void Hide(string hintKey, Transform hintable)
        {
            if (hintable == null)
            {
                return;
            }
            
            var el = hintable.Find(hintKey);
            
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
            
            // Only a part that Show changed has a holder; the copy is destroyed before the
            // original shared material goes back.
            var materialHolder = el.GetComponent<MaterialHolder>();
            if (materialHolder != null)
            {
                var childMesh = el.GetComponent<MeshRenderer>();
                
                Destroy(childMesh.material);
                childMesh.material = materialHolder.material;
                Destroy(materialHolder);
            }
        }
    }
    
    /// <summary>
    /// Carries a part's pre-hint shared material from Show to Hide.
    /// </summary>
    public class MaterialHolder : MonoBehaviour
    {
        public Material material;
    }
}
