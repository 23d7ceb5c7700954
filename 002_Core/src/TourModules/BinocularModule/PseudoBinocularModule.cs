/*
 * Gives binocular camera placement with no boxes, materials or textures: it attaches a
 * sub-spectator to the tour object's spectator and forwards separation and camera setup to it.
 */
using System;
using Core.TourBuilder;
using UnityEngine;

#nullable enable

namespace Core.TourModules.BinocularModule
{
    public class PseudoBinocularModule : IBinocularModule
    {
        public BinocularSubSpectator SubSpectator { get; private set; } = null!;
        
        public PseudoBinocularModule(ITourObject tourObject, ITourEnvironment env)
        {
            // The sub-spectator object is created through the environment; Dispose below leaves it
            // untouched.
            SubSpectator = env.CreateGameObject("BinocularSubSpectator").AddComponent<BinocularSubSpectator>();
            tourObject.AttachToSpectator(SubSpectator.transform);
        }

        public void SetSeparation(float value) => SubSpectator.Separation = value;

        public IDisposable SetMainDisplayCamera(Camera maindisplay) => SubSpectator.SetMainDisplay(maindisplay);

        public IDisposable SetEyesCameras(Camera left, Camera right) => SubSpectator.SetEyes(left, right);

        public void Dispose()
        {
        }
    }
}
