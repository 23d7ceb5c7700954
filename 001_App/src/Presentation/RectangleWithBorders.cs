/*
 * Passes the RectTransform's current width and height to the Image's material as shader properties
 * on every render, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation
{
    [RequireComponent(typeof(Image))]
    [ExecuteInEditMode]
    public class RectangleWithBorders : MonoBehaviour
    {
        /// <summary>
        /// Property ids are looked up once and reused for every SetFloat call.
        /// </summary>
        private static readonly int Width = Shader.PropertyToID("_Width");
        private static readonly int Height = Shader.PropertyToID("_Height");

        private void ProvidePropsToMaterial()
        {
            Material material = GetComponent<Image>().material;
            material.SetFloat(Width, ((RectTransform)transform).rect.width);
            material.SetFloat(Height, ((RectTransform)transform).rect.height);
        }

        private void OnRenderObject()
        {
            ProvidePropsToMaterial();
        }
    }
}
