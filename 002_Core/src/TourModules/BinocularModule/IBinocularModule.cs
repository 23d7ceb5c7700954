/*
 * Contract for a stereo module that exposes a sub-spectator, a setter for eye separation, and
 * camera assignments that return IDisposable handles.
 */
using System;
using UnityEngine;
using Core.TourBuilder;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;

namespace Core.TourModules.BinocularModule
{
    public interface IBinocularModule : IDisposable
    {
        BinocularSubSpectator SubSpectator { get; }
        void SetSeparation(float value);
        IDisposable SetMainDisplayCamera(Camera maindisplay);
        IDisposable SetEyesCameras(Camera left, Camera right);
    }
}
