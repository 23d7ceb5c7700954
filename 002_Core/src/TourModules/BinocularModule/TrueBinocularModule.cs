/*
 * Shows stereo cubemaps on boxes for each eye. Each eye has its own layer: the eye cameras see
 * only their own layer, and the main display sees neither. Loading and showing are separate steps.
 * GetInterruption loads the next point's left and right textures into cubemaps, and OnMoveToPoint
 * fades the boxes out, waits, applies that pair with the point's rotation and fades them back in.
 * The previously shown pair waits in toFreeCubemaps until the swap frees it.
 */
using System;
using Core.TourBuilder;
using Core.Utils;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class TrueBinocularModule : BaseDisposableModule, IInterruptorModule, IBinocularModule, IMoveToPointModule
    {
        public BinocularSubSpectator SubSpectator { get; }
        
        private readonly BinocularMaterial binocularMaterial;
        
        private readonly IBinocularModuleAssetsProvider assets;

        private readonly LayerMask leftEyeMask;
        private readonly LayerMask rightEyeMask;

        private readonly BinocularBoxController boxController;

        /// <summary>
        /// The pair loaded last, which the next swap applies.
        /// </summary>
        private (Texture2D[] left, Texture2D[] right) cubemaps;
        /// <summary>
        /// The pair that was shown before the last load; it is freed at the next swap or on
        /// Dispose.
        /// </summary>
        private (Texture2D[] left, Texture2D[] right) toFreeCubemaps;
        
        public TrueBinocularModule(
            ITourObject tourObject,
            ITourEnvironment env,
            string leftBoxLayer,
            string rightBoxLayer,
            IBinocularModuleAssetsProvider assets = null)
        {
            this.assets = assets;
            
            var root = env.CreateGameObject("BinocularSubSpectator");
            
            SubSpectator = root.AddComponent<BinocularSubSpectator>();
            tourObject.AttachToSpectator(SubSpectator.transform);

            boxController = root.AddComponent<BinocularBoxController>();
            boxController.Subspectator = SubSpectator;

            leftEyeMask = LayerMask.GetMask(leftBoxLayer);
            rightEyeMask = LayerMask.GetMask(rightBoxLayer);
            
            // The box controller is set up with the layer names here, and the material it then
            // exposes is the one the fades and swaps drive.
            boxController.InitForTrueBinocular(leftBoxLayer, rightBoxLayer);
            
            binocularMaterial = boxController.Material;
        }
        
        private void SwapCubemaps(TourPoint point)
        {
            // Frees the pair that was on screen before this point's load, then clears it so
            // Dispose does not free it a second time.
            assets.FreeTextures(0, toFreeCubemaps.left, toFreeCubemaps.right);
            toFreeCubemaps = default;

            binocularMaterial.ApplyCubemaps(cubemaps.left, cubemaps.right, point.Rotation);
            // The fade-in runs without being awaited and stops on the module's Token.
            Tween01(Token);
        }


        public async UniTask GetInterruption(TourPoint point, System.Threading.CancellationToken cancellationToken)
        {
            (Texture2D[] left, Texture2D[] right) texturesPair;
            // Both eye loads start before either is awaited, so they run at the same time.
            var left = assets.GetTexturesForPointLeftEyeAsync(point.Id, cancellationToken);
            var right = assets.GetTexturesForPointRightEyeAsync(point.Id, cancellationToken);
            
            try
            {
                texturesPair = await UniTask.WhenAll(left, right);
            }
            catch (Exception)
            {
                // The eye whose load succeeded gives its textures back, since the pair is dropped.
                assets.FreeTextures(0, Loaded(left), Loaded(right));
                throw new InterruptionAbortException($"{nameof(TrueBinocularModule)} :: {nameof(GetInterruption)}");
            }
            
            // Rotation happens only on success, so a failed load leaves the shown pair and the
            // pending-free pair untouched. A pair still pending means the last move never swapped
            // its pair in: that unshown pair is freed, and the shown one stays pending.
            if (toFreeCubemaps.left != null || toFreeCubemaps.right != null)
                assets.FreeTextures(0, cubemaps.left, cubemaps.right);
            else
                toFreeCubemaps = cubemaps;
            cubemaps = texturesPair;
            return;
        }

        public async UniTask OnMoveToPoint(TourPoint point, System.Threading.CancellationToken cancellationToken)
        {
            // The fade-out starts without being awaited. The fixed delay gives it time before the
            // swap, and the point's token cancels only the delay.
            Tween10(Token);
            // A cancelled delay throws, so no swap happens and the loaded pair stays in cubemaps
            // until the next load or move.
            await UniTask.Delay(TimeSpan.FromSeconds(BinocularModuleConstants.AlphaTransaction01Delay), cancellationToken: cancellationToken);
            SwapCubemaps(point);
        }
        
        public void SetSeparation(float value)
        {
            SubSpectator.Separation = value;
        }

        public IDisposable SetMainDisplayCamera(Camera maindisplay)
        {
            // The main display hides both eye layers, so only the eye cameras draw the boxes.
            var sub = SubSpectator.SetMainDisplay(maindisplay);

            maindisplay.LayerCullingHide(leftEyeMask);
            maindisplay.LayerCullingHide(rightEyeMask);
            
            return sub;
        }

        public IDisposable SetEyesCameras(Camera left, Camera right)
        {
            var sub = SubSpectator.SetEyes(left, right);
            
            // Each eye camera shows its own layer and hides the other, so each eye sees only its
            // own cubemap.
            left.LayerCullingShow(leftEyeMask);
            left.LayerCullingHide(rightEyeMask);
            
            right.LayerCullingShow(rightEyeMask);
            right.LayerCullingHide(leftEyeMask);

            boxController.enabled = true;
         
            // Undoing this hides each eye's own layer again and turns the box controller off
            // before disposing the subscription from SetEyes.
            return Disposable.CreateWithState(sub, disposable =>
            {
                left.LayerCullingHide(leftEyeMask);
                right.LayerCullingHide(rightEyeMask);
                
                boxController.enabled = false;
                 
                disposable.Dispose();
            });
        }
        
		private async UniTask Tween01(System.Threading.CancellationToken cancellationToken)
		{
			// The boxes are turned on before alpha rises from 0 to 1.
			EnableBoxes();
			await Tween.DoInOutCubicFloat(binocularMaterial.SetAlpha, 0, 1, BinocularModuleConstants.AlphaTransactionDuration, cancellationToken);
		}
		
		private async UniTask Tween10(System.Threading.CancellationToken cancellationToken)
		{
			await Tween.DoInOutCubicFloat(binocularMaterial.SetAlpha, 1, 0, BinocularModuleConstants.AlphaTransactionDuration, cancellationToken);
			// The boxes are turned off only after alpha has reached 0.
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

        public override void Dispose()
        {
           // Hands back both held pairs, the shown one and the pending one, before the base
           // cleanup.
           FreeCurrentTexturesBuffer();
           base.Dispose();
        }

        private static Texture2D[] Loaded(UniTask<Texture2D[]> eye) =>
            eye.AsTask().IsCompletedSuccessfully ? eye.AsTask().Result : null;

        public void FreeCurrentTexturesBuffer()
        {
            assets.FreeTextures(0, cubemaps.left, cubemaps.right);
            assets.FreeTextures(0, toFreeCubemaps.left, toFreeCubemaps.right);
        }

    }
}
