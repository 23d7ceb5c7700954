/*
 * Reparents the serialized attachable under a target, keeping its local position, rotation and
 * scale, and remembers the target so IsAttachedTo can compare by reference.
 */
using UnityEngine;

namespace App.Gateways.TourLauncher.Vr
{
    public class Attacher : MonoBehaviour
    {
        [SerializeField] private Transform attachable;
        private                  Transform target;

        public bool IsAttachedTo(Transform trg) => target == trg;

        public void AttachTo(Transform trg)
        {
            attachable.SetParent(trg, false);
            target = trg;
        }
    }
}
