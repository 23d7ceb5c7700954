/*
 * Draws the reticle by setting a texture and a color on a material, and shows a cross icon for a
 * set time before returning to the regular look. SetCrossIcon starts the countdown and Update
 * counts it down each frame. Enabling the object resets it to the regular icon.
 */
using UnityEngine;

namespace App.Gateways.TourLauncher.Reticle
{
    public class ReticleView : MonoBehaviour
    {
        private static readonly int MainTexHandle = Shader.PropertyToID("_MainTex");
        private static readonly int ColorHandle = Shader.PropertyToID("_Color");

        [SerializeField]
        private float crossDurationInSeconds;
        [SerializeField]
        private Texture2D regularIcon;
        [SerializeField]
        private Texture2D crossIcon;
        [SerializeField]
        private Material reticleMaterial;
        [SerializeField]
        private Color regularColor;
        [SerializeField]
        private Color crossColor;

        private bool cross;

        private float crossIconTime;

        public void SetCrossIcon()
        {
            // The request is ignored while the object is inactive; OnEnable resets to the regular
            // icon anyway.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            UpdateState(crossIcon, crossColor);
            cross = true;
            crossIconTime = crossDurationInSeconds;
        }

        private void Update()
        {
            if (!cross)
            {
                return;
            }

            // With crossDurationInSeconds of 0.5, the cross stays until 0.5 seconds of deltaTime
            // have added up.
            crossIconTime -= Time.deltaTime;

            if (crossIconTime <= 0f)
            {
                Reset();
            }
        }

        private void OnEnable()
        {
            Reset();
        }

        private void Reset()
        {
            cross = false;
            crossIconTime = 0f;
            UpdateState(regularIcon, regularColor);
        }

        private void UpdateState(Texture tex, Color color)
        {
            // Writes to the referenced material itself, so every renderer that uses it changes
            // too.
            reticleMaterial.SetTexture(MainTexHandle, tex);
            reticleMaterial.SetColor(ColorHandle, color);
        }

        public float Scale
        {
            // Scale is uniform, so the x component stands for all three axes.
            get => transform.localScale.x;
            set => transform.localScale = Vector3.one * value;
        }

        public void Enable()
        {
            gameObject.SetActive(true);
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
