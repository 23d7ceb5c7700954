/*
 * Each LateUpdate places this object `forward` units ahead of posTarget along rotTraget's facing,
 * and copies rotTraget's rotation.
 */
using UnityEngine;

namespace App
{
    public class DumbTransformAlign : MonoBehaviour
    {
        [SerializeField] private Transform posTarget;
        [SerializeField] private Transform rotTraget;
        public float forward;

        private Transform self;

        private void Awake()
        {
            self = transform;
        }

        private void LateUpdate()
        {
            // Running in LateUpdate means targets moved during this frame's Update are already in
            // place.
            self.position = posTarget.position + (rotTraget.forward * forward);
            self.rotation = rotTraget.rotation;
        }
    }
}
