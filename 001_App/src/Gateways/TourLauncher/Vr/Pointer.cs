/*
 * Casts a ray each frame from the controller the pointer is attached to and keeps the first hit
 * point and object. It places the reticle on valid hits and hides it otherwise. The reticle is
 * small while over UI and large otherwise.
 */
using App.Gateways.TourLauncher.Reticle;
using App.Gateways.VrStuff;
using HTC.UnityPlugin.Pointer3D;
using HTC.UnityPlugin.Vive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace App.Gateways.TourLauncher.Vr
{
    public class Pointer : MonoBehaviour
    {
        [SerializeField]
        private ViveRaycaster caster;

        private VrController attachTarget;
        public ReticleController reticleController;

        private Vector3 point;
        private GameObject hit;
        
        
        public Vector3 Point => point;

        [SerializeField]
        private LayerMask uiLayer;

        public bool IsOverUI()
        {
            // Compares the hit layer's single bit with the whole mask, so the result is true only
            // when uiLayer holds exactly that one layer. For example, a hit on layer 5 needs a
            // mask value of 32.
            return hit != null && 1 << hit.layer == uiLayer;
        }

        private void Start()
        {
            caster.FarDistance = 1500f;
        }

        private void LateUpdate()
        {
            var raycastResult = caster.FirstRaycastResult();
            point = raycastResult.worldPosition;
            hit = raycastResult.gameObject;

            if (!raycastResult.isValid)
            {
                reticleController.Deactivate();
                return;
            }
            
            CalcSize();
            
            reticleController.Handle(raycastResult.worldPosition, raycastResult.worldNormal);
        }

        private bool overUiBuffer;

        private void CalcSize()
        {
            var overUI = IsOverUI();

            // Remembering the previous state means the scale is only rewritten when the pointer
            // enters or leaves UI.
            if (overUiBuffer == overUI)
            {
                return;
            }

            reticleController.View.Scale = overUI ? 0.03f : 0.3f;

            overUiBuffer = overUI;
        }

        public bool IsAttachedTo(VrController ctrl)
        {
            return attachTarget == ctrl;
        }

        public void AttachTo(VrController ctrl)
        {
            // Passing false keeps the caster's local pose relative to the new controller.
            caster.transform.SetParent(ctrl.transform, false);
            caster.viveRole.Set(ViveRoleProperty.New(ctrl.handRole));
            attachTarget = ctrl;
        }
    }
}
