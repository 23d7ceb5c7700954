/*
 * Disables positional head tracking and makes this transform the origin of every child SteamVR
 * tracker. Each physics step it moves itself opposite the head's local position, cancelling head
 * translation for its children.
 */
using UnityEngine;
using UnityEngine.XR;

namespace App.Gateways.TourLauncher.Vr
{
    public class Compensator : MonoBehaviour
    {
        private void Awake()
        {
            InputTracking.disablePositionalTracking = true;
            var trackers = GetComponentsInChildren<SteamVR_TrackedObject>();
            foreach (var tracker in trackers) tracker.origin = transform;
        }

        private void FixedUpdate()
        {
            transform.localPosition = -InputTracking.GetLocalPosition(XRNode.Head);
        }
    }
}
