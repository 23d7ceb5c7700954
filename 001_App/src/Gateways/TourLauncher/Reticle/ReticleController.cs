/*
 * Positions a reticle at a point, facing along a surface normal, and shows its view the first time
 * it is handled after a deactivation. Enable and Disable switch the whole object, while Deactivate
 * hides only the view.
 */
using UnityEngine;

namespace App.Gateways.TourLauncher.Reticle
{
    [RequireComponent(typeof(ReticleView))]
    public class ReticleController : MonoBehaviour
    {
        private ReticleView view;

        /// <summary>
        /// Fetched lazily; RequireComponent ensures the component is present.
        /// </summary>
        public ReticleView View
        {
            get
            {
                if (view == null)
                {
                    view = GetComponent<ReticleView>();
                }

                return view;
            }
        }

        public float max = 7f;
        public float min = 1.5f;
        public bool isActivated;

        public void Handle(Vector3 position, Vector3 forward)
        {
            transform.position = position;
            // Turns the reticle's forward axis to point along the given normal.
            transform.LookAt(position + forward);
            if (!isActivated)
            {
                isActivated = true;
                View.Enable();
            }
        }

        public void Handle(RaycastHit hit)
        {
            Handle(hit.point, hit.normal);
        }

        public void Handle(Ray ray, RaycastHit hit)
        {
            // The hit distance is clamped to min..max. With the defaults, a hit 10 units away puts
            // the reticle 7 along the ray, and a hit 0.5 away puts it at 1.5.
            var position = ray.origin + ray.direction *
                Mathf.Clamp((hit.point - ray.origin).magnitude, min, max);
            Handle(position, hit.normal);
        }

        public void Enable()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public void Disable()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(false);
        }

        public void Deactivate()
        {
            isActivated = false;
            View.Disable();
        }
    }
}
