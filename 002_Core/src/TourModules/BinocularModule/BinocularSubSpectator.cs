/*
 * Carries the eye cameras, and optionally a main display camera, at this object's position. Each
 * frame it places the left and right eye half the separation to either side, along each eye's own
 * right axis. It also turns the main display camera to the left eye's rotation. SetEyes and
 * SetMainDisplay each return a disposable that clears the flag and stops that part of the update.
 */
using System;
using UnityEngine;

namespace Core.TourModules.BinocularModule{
    public class BinocularSubSpectator : MonoBehaviour
    {
        public float Separation;
        public Camera left;
        public Camera right;
        public Camera mainDisplayCam;
        public Transform tleft;
        public Transform tright;
        public Transform tmainDisplayCam;
        
        
        public bool HasEyes { get; private set; }
        private bool HasMainDisplay;

        public IDisposable SetEyes(Camera leftEyeCamera, Camera rightEyeCamera)
        {
            left = leftEyeCamera;
            right = rightEyeCamera;
            tleft = leftEyeCamera.transform;
            tright = rightEyeCamera.transform;
            // Both eye transforms are scaled to zero when they are attached.
            tleft.localScale = Vector3.zero;
            tright.localScale = Vector3.zero;
            HasEyes = true;
            return UniRx.Disposable.Create(() =>
            {
                HasEyes = false;
                left = null!;
                right = null!;
            });
        }

        public IDisposable SetMainDisplay(Camera mainDisplayCamera)
        {
            mainDisplayCam = mainDisplayCamera;
            tmainDisplayCam = mainDisplayCamera.transform;
            HasMainDisplay = true;
            return UniRx.Disposable.Create(() =>
            {
                HasMainDisplay = false;
                mainDisplayCam = null!;
            });
        }

        private void Update()
        {
            if (HasEyes)
            {
                // Example: Separation 0.064 puts the left eye 0.032 units to its left of this
                // object and the right eye 0.032 units to its right.
                tleft.position = transform.position - tleft.right * Separation * 0.5f;
                tright.position = transform.position + tright.right * Separation * 0.5f;
            }

            if (HasMainDisplay)
            {
                // Copies the left eye's rotation, so this relies on the transform that SetEyes
                // stored.
                tmainDisplayCam.rotation = tleft.rotation;
            }
        }
    }
}
