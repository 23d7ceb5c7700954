/*
 * Lends one binocular sub-spectator's left, right and main display cameras to another
 * sub-spectator or to a binocular module, disabling and renaming the lender while they are lent.
 * Each Share collects the borrower's bindings in a composite and returns a disposable. That
 * disposable rebinds the cameras to the lender, releases the composite, strips the suffix and
 * re-enables the lender.
 */
using System;
using Core.TourModules.BinocularModule;
using UniRx;
using UnityEngine;

namespace App.Gateways.TourLauncher
{
    public static class BinocularSubSpectatorExtension
    {
        /// <summary>
        /// Hands this spectator's eyes and main display camera to another spectator and disables
        /// this one; disposing the result gives them back and enables it again.
        /// </summary>
        public static IDisposable Share(this BinocularSubSpectator @this, BinocularSubSpectator other)
        {
            @this.enabled = false;
            // The suffix marks a lent spectator: "Spec" becomes "Spec (shared)" and is turned back
            // into "Spec" on dispose.
            @this.name = $"{@this.name} (shared)";
            var d = new CompositeDisposable();
            d.Add(other.SetEyes(@this.left, @this.right));
            d.Add(other.SetMainDisplay(@this.mainDisplayCam));
            return Disposable.CreateWithState(d, composite =>
            {
                // Either side may be a destroyed Unity object by dispose time; Unity's overloaded
                // null check catches that, and then the whole restore is skipped.
                if (@this == null) return;
                if (other == null) return;
                // Cameras are taken back before the other spectator's bindings release them.
                @this.SetEyes(other.left, other.right);
                @this.SetMainDisplay(other.mainDisplayCam);
                composite.Dispose();
                @this.name = @this.name.Replace(" (shared)", "");
                @this.enabled = true;
            });
        }

        public static IDisposable Share(this BinocularSubSpectator @this, BinocularModule module)
        {
            @this.enabled = false;
            @this.name = $"{@this.name} (shared)";
            var d = new CompositeDisposable();
            d.Add(module.SetEyesCameras(@this.left, @this.right));
            d.Add(module.SetMainDisplayCamera(@this.mainDisplayCam));
            // The module also takes the lender's eye separation, and the dispose action does not
            // set it back.
            module.SetSeparation(@this.Separation);
            return Disposable.CreateWithState(d, composite =>
            {
                if (@this == null) return;
                Debug.Log("Dispose");
                // The cameras to take back are read from the module's own sub-spectator when the
                // dispose runs, not when Share is called.
                @this.SetEyes(module.subspectator.left, module.subspectator.right);
                @this.SetMainDisplay(module.subspectator.mainDisplayCam);
                composite.Dispose();
                Debug.Log("Correct");
                @this.name = @this.name.Replace(" (shared)", "");
                @this.enabled = true;
            });
        }
    }
}
