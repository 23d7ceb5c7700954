/*
 * Each frame casts a ray 1500 units long from cam through the mouse position and ignores whether
 * it hit anything.
 */
using UnityEngine;

namespace App.Gateways.TourLauncher
{
    public class MouseCaster : MonoBehaviour
    {
        public Camera cam;

        private void Update()
        {
            Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), 1500);
        }
    }
}
