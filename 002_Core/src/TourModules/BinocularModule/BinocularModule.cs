/*
 * Switches panoramas per eye for stereo viewing, or, with no assets provider, only positions the
 * eye cameras. In true mode, GetInterruption loads both eyes' textures for the next point and
 * holds them as the pending pair. It also moves the shown pair into toFreeCubemaps. OnMoveToPoint
 * fades the boxes out, waits, then swaps: it frees the old pair, applies the new one with the
 * point's rotation, and fades in. So GetInterruption has to run before OnMoveToPoint for the same
 * point. Camera setup uses layer culling: each eye camera sees only its own box, and the main
 * display sees neither.
 */
using System;
using System.Threading;
using Core.TourBuilder;
using Core.Utils;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularModule : BaseDisposableModule, IInterruptorModule, IMoveToPointModule
    {
        public readonly bool IsPseudoOnly;
        /// <summary>
        /// Stays null in pseudo mode; every member that uses it returns early when IsPseudoOnly is
        /// set.
        /// </summary>
        private readonly BinocularMaterial binocularMaterial = null!;
        private readonly IBinocularModuleAssetsProvider? assets;
        
        public readonly BinocularSubSpectator subspectator;
        private readonly LayerMask leftEyeMask;
        private readonly LayerMask rightEyeMask;
        private readonly BinocularBoxController? boxController;
        
        /// <summary>
        /// The pair loaded most recently, which may not be shown yet; toFreeCubemaps holds the pair
        /// to release after the next swap.
        /// </summary>
        private (Texture2D[] leftTextures, Texture2D[] rightTextures) cubemaps;
        private (Texture2D[] leftTextures, Texture2D[] rightTextures) toFreeCubemaps;

        public BinocularModule(ITourObject tourObject, ITourEnvironment env, string leftBoxLayer, string rightBoxLayer, IBinocularModuleAssetsProvider? assets = null)
        {
            IsPseudoOnly = assets == null;
            this.assets = assets;
            var subspectatorGb = env.CreateGameObject("BinocularSubSpectator");
            subspectator = subspectatorGb.AddComponent<BinocularSubSpectator>();
            tourObject.AttachToSpectator(subspectator.transform);
            boxController = subspectatorGb.AddComponent<BinocularBoxController>();
            boxController.Subspectator = subspectator;
            
            // In pseudo mode the layer masks stay at their default, and the box controller never
            // builds boxes, so its Update does nothing.
            if (IsPseudoOnly) return;
            leftEyeMask = LayerMask.GetMask(leftBoxLayer);
            rightEyeMask = LayerMask.GetMask(rightBoxLayer);
            
            boxController.InitForTrueBinocular(leftBoxLayer, rightBoxLayer);
            binocularMaterial = boxController.Material;
        }
        
        /// <summary>
        /// Only reached from OnMoveToPoint after the fade-out delay. The old pair is released only
        /// once it is no longer shown. Tween01 is started without being awaited, and it fades up
        /// from the alpha 0 that ApplyCubemaps just set.
        /// </summary>
        private void SwapCubemaps(TourPoint point)
        {
            assets.FreeTextures(0, toFreeCubemaps.leftTextures, toFreeCubemaps.rightTextures);
            toFreeCubemaps = default;
            binocularMaterial.ApplyCubemaps(cubemaps.leftTextures, cubemaps.rightTextures, point.Rotation);
            Tween01(Token);
        }

        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            if (IsPseudoOnly) return;
            // Both loads start before either is awaited, so the two eyes load at the same time.
            var left = assets.GetTexturesForPointLeftEyeAsync(point.Id, cancellationToken);
            var right = assets.GetTexturesForPointRightEyeAsync(point.Id, cancellationToken);

            try
            {
                var (leftTextures, rightTextures) = await UniTask.WhenAll(left, right);
            
                // Keeps the previous pair so it can be freed after the fade-out, while the new
                // pair is shown. A pair still pending means the last move never swapped its pair
                // in: that unshown pair is freed, and the shown one stays pending.
                if (toFreeCubemaps.leftTextures != null || toFreeCubemaps.rightTextures != null)
                    assets.FreeTextures(0, cubemaps.leftTextures, cubemaps.rightTextures);
                else
                    toFreeCubemaps = cubemaps;
                cubemaps = (leftTextures, rightTextures);
            }
            catch (Exception)
            {
                // The eye whose load succeeded gives its textures back, since the pair is dropped.
                assets.FreeTextures(0, Loaded(left), Loaded(right));
                throw new InterruptionAbortException("BinocularModule :: GetInterruption");
            }
        }

        public async UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken)
        {
            if (IsPseudoOnly) return;
            // The fade-out is not awaited; the delay below decides when the swap happens relative
            // to it.
            Tween10(Token);
            // If cancelled here, SwapCubemaps is skipped and the loaded pair stays pending; the
            // next GetInterruption frees that pair.
            await UniTask.Delay(TimeSpan.FromSeconds(BinocularModuleConstants.AlphaTransaction01Delay), cancellationToken: cancellationToken);
            SwapCubemaps(point);
            Debug.Log("bin закончил");
        }

        public void SetSeparation(float value) => subspectator.Separation = value;

        /// <summary>
        /// The returned disposable only undoes the main display setup in the sub-spectator; the two
        /// culled eye layers stay hidden on that camera.
        /// </summary>
        public IDisposable SetMainDisplayCamera(Camera maindisplay)
        {
            var subspectatorDisposable = subspectator.SetMainDisplay(maindisplay);
            if (IsPseudoOnly) return subspectatorDisposable;
            maindisplay.LayerCullingHide(leftEyeMask);
            maindisplay.LayerCullingHide(rightEyeMask);
            return subspectatorDisposable;
        }

        /// <summary>
        /// The left camera shows only the left layer and the right camera only the right layer, so
        /// each eye sees just its own box.
        /// </summary>
        public IDisposable SetEyesCameras(Camera left, Camera right)
        {
            var subspectatorDisposable = subspectator.SetEyes(left, right);
            if (IsPseudoOnly) return subspectatorDisposable;
            
            left.LayerCullingShow(leftEyeMask);
            left.LayerCullingHide(rightEyeMask);
            right.LayerCullingShow(rightEyeMask);
            right.LayerCullingHide(leftEyeMask);
            
            // Turns on the box controller's Update so the boxes follow the eye cameras.
            boxController.enabled = true;
            
            // On disposal each camera also hides its own layer, so it then hides both eye layers.
            // The box controller is stopped before the sub-spectator drops the eyes.
            return Disposable.CreateWithState(subspectatorDisposable, d =>
            {
                left.LayerCullingHide(leftEyeMask);
                right.LayerCullingHide(rightEyeMask);
                boxController.enabled = false;
                d.Dispose();
            });
        }

        #region material

        private async UniTask Tween01(CancellationToken cancellationToken)
        {
            // Boxes are turned on before alpha rises, so the fade-in is visible from its start.
            EnableBoxes();
            await Tween.DoInOutCubicFloat(binocularMaterial.SetAlpha, 0f, 1f, BinocularModuleConstants.AlphaTransactionDuration, cancellationToken);
        }

        private async UniTask Tween10(CancellationToken cancellationToken)
        {
            await Tween.DoInOutCubicFloat(binocularMaterial.SetAlpha, 1f, 0f, BinocularModuleConstants.AlphaTransactionDuration, cancellationToken);
            // Boxes are turned off only after alpha has reached 0.
            DisableBoxes();
        }
        
        private void DisableBoxes()
        {
            boxController.DisableBoxes();
        }
        
        private void EnableBoxes()
        {
            boxController.EnableBoxes();
        }
        
        #endregion
        
        
        public override void Dispose()
        {
            // Releases both the current and the pending pair before the base class tears down.
            FreeCurrentTexturesBuffer();
            base.Dispose();
        }

        /// <summary>
        /// Gives the textures of an eye whose load finished successfully; an eye that faulted, was
        /// cancelled or is unfinished gives null.
        /// </summary>
        private static Texture2D[] Loaded(UniTask<Texture2D[]> eye) =>
            eye.AsTask().IsCompletedSuccessfully ? eye.AsTask().Result : null;

        /// <summary>
        /// Releases both held pairs without clearing the fields; in pseudo mode nothing is held.
        /// </summary>
        public void FreeCurrentTexturesBuffer()
        {
            if (IsPseudoOnly) return;
            assets.FreeTextures(0, cubemaps.leftTextures, cubemaps.rightTextures);
            assets.FreeTextures(0, toFreeCubemaps.leftTextures, toFreeCubemaps.rightTextures);
        }
    }
}
