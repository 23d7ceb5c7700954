/*
 * Turns this object every frame, after other updates, so its forward axis points from the target
 * toward it, with world up as up. Nothing happens while no target is set.
 */
using UnityEngine;


namespace App.Gateways.VrStuff
{
    public class Billboard : MonoBehaviour
    {
        public Transform target;
        
        private Transform self;
        
        private void Awake() => self = transform;
        
        void LateUpdate()
        {
            if (target == null) return;
            
            self.rotation = Quaternion.LookRotation(
                self.position - target.position, Vector3.up);
        }
    }
}
