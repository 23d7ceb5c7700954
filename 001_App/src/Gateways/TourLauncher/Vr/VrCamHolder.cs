/*
 * Places the left and right eye transforms symmetrically about this object every frame, each
 * offset along its own right axis by Separation. The main display camera copies the left eye's
 * rotation. Start sets Separation to half the tracked distance between the eyes.
 */
using UnityEngine;
using UnityEngine.XR;

namespace App.Gateways.TourLauncher.Vr
{
    public class VrCamHolder : MonoBehaviour
    {
        public Transform leftEyeCam;
        public Transform rightEyeCam;
        public Transform mainDisplayCam;

        [Range(-5f, 5f)]
        public float Separation;

        public float EyeDistance => Vector3.Distance(InputTracking.GetLocalPosition(XRNode.LeftEye),
            InputTracking.GetLocalPosition(XRNode.RightEye));

        public float LeftEyeToHeadDistance => Vector3.Distance(InputTracking.GetLocalPosition(XRNode.LeftEye),
            InputTracking.GetLocalPosition(XRNode.Head));

        public float RightEyeToHeadDistance => Vector3.Distance(InputTracking.GetLocalPosition(XRNode.RightEye),
            InputTracking.GetLocalPosition(XRNode.Head));

        public void Start()
        {
            // Shrinks both eye transforms, and everything under them, to zero size.
            leftEyeCam.localScale = Vector3.zero;
            rightEyeCam.localScale = Vector3.zero;
            ResetToDefaults();
            
            Debug.Log($"Start holder {Separation}");
        }

        public void Update()
        {
            Recalculate();
        }

        public void ResetToDefaults()
        {
            // Eyes tracked 0.064 apart give 0.032, so each eye sits 0.032 from the center.
            Separation = EyeDistance / 2f;
        }

        private void Recalculate()
        {
            leftEyeCam.position = transform.position - leftEyeCam.right * Separation;
            rightEyeCam.position = transform.position + rightEyeCam.right * Separation;

            if (mainDisplayCam != null)
                mainDisplayCam.rotation = leftEyeCam.rotation;
        }
    }
}
