/*
 * Each frame places this object forward units along the target's facing direction and copies the
 * target's rotation. The execution order of -15999 runs this Update before default-order scripts.
 */
using UnityEngine;

namespace App.Gateways.TourLauncher
{
    [DefaultExecutionOrder(-15999)]
    public class SpectatorAlign : MonoBehaviour
    {
        public Transform target;
        public float     forward;

        private Transform self;

        void Awake() => self = transform;
        
        void Update()
        {
            self.position = target.position + target.forward * forward;
            self.rotation = target.rotation;
        }
    }
}
