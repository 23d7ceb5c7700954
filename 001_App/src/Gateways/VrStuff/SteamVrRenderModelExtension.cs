using System;
using App.Gateways.TourLauncher.Vr;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;

namespace App.Gateways.VrStuff
{
    public class SteamVrRenderModelExtension : MonoBehaviour
    {
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        [SerializeField] private Texture oculusControllerTexture;
        [SerializeField] private Texture viveControllerTexture;
        private UnityAction<SteamVR_RenderModel, bool> modelLoaded;


        void Awake()
        {
            // after model loaded, you can modify it, because partly models will reseted when loaded
            SteamVR_Events.RenderModelLoaded.Listen(modelLoaded = (SteamVR_RenderModel mdl, bool arg1) =>
            {
                // A model that failed to load has no renderer to change.
                if (!arg1) return;
                // Changing the shared material affects every renderer that uses it, not one
                // instance.
                var material = mdl.GetComponentInChildren<MeshRenderer>().sharedMaterial;
                switch (HardwareTypeChecker.Check())
                {
                    case HardwareTypeChecker.HardwareType.Oculus:
                        material.SetTexture(MainTex, oculusControllerTexture);
                        break;
                    
                    case HardwareTypeChecker.HardwareType.Vive:
                        material.SetTexture(MainTex, viveControllerTexture);
                        break;
                    
                    // Any headset type other than Oculus or Vive keeps the model's own texture.
                    default:
                        break;
                }
            });
        }

        private void OnDestroy()
        {
            SteamVR_Events.RenderModelLoaded.Remove(modelLoaded);
        }
    }
}
