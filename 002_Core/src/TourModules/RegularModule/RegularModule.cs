/*
 * Drives a 360-degree panorama by blending two sets of cube-map textures on shared materials while
 * moving a spectator object. GetInterruption loads the target point's textures into
 * texturesBuffer, then OnMoveToPoint passes them to matStrategy.ApplyCubemap, which moves the
 * current state into the previous one, writes previous into the shader's A slots and new into the
 * B slots, and resets the blend fraction to 0. Raising the fraction to 1 shows only the new cube,
 * after which the previous textures are freed. The first point, and any point at least
 * teleportationDistance away, switches at once (behind the fader for far jumps); nearer points
 * tween position and fraction together.
 */
using System;
using System.Linq;
using System.Threading;
using Core.TourBuilder;
using Core.TourBuilder.Spectators;
using Core.Utils;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Object = UnityEngine.Object;


namespace Core.TourModules.RegularModule
{
    /// <summary>
    /// Модуль для управления сферической панорамой (360 градусов).
    /// Занимается управлением материалом и куба-мапом.
    /// </summary>
    public class RegularModule : IInterruptorModule, IDisposable, IMoveToPointModule
    {
        public readonly RegularModuleMaterialStrategy matStrategy;
        
        private readonly ITourAssetsProvider assets;
        public SimpleRegularSpectator Spectator { get; }

        
        // текуущие текстуры
        private Texture2D[] texturesBuffer = null;

        /// <summary>
        /// Frees whatever the most recent GetInterruption loaded.
        /// </summary>
        public void FreeCurrentTexturesBuffer() => assets.FreeTextures(0, texturesBuffer);

        /// <summary>
        /// Used only for far jumps, so it must be assigned before any move of at least
        /// teleportationDistance.
        /// </summary>
        public IFader fader = null;

        /// <summary>
        /// Left at 0, no distance is below it, so every move after the first goes through the
        /// fader.
        /// </summary>
        public float teleportationDistance;

        private Vector3 prevPointPosition;
        /// <summary>
        /// The first move has no previous position to measure from, so it always switches
        /// immediately.
        /// </summary>
        private bool firstPoint = true;

        public RegularModule(ITourObject baseComponent, ITourAssetsProvider assets, ITourEnvironment tourEnvironment,
            TourPoint startPoint, Quaternion startRotation)
        {
            this.assets = assets;

            // The strategy frees textures through the assets provider, always passing 0 as the
            // first argument.
            matStrategy = new RegularModuleMaterialStrategy((ds) => assets.FreeTextures(0, ds));
            Spectator = tourEnvironment.CreateGameObject("RegularSpectator").AddComponent<SimpleRegularSpectator>();

            Spectator.Attach(baseComponent.AttachablesContainer);
            Spectator.Set(startPoint.Position, startRotation);

            // Rotation input from the tour object goes straight to the spectator.
            baseComponent.RotateSpectator.Subscribe(Spectator.Rotate);
        }

        private void MoveImmediately(TourPoint point)
        {
            matStrategy.ApplyCubemap(texturesBuffer, point.Position, point.Rotation);
            Spectator.transform.position = point.Position;
            // Jumps the fraction to 1 so only the new cube is visible; like Tween01 this frees
            // the previous textures.
            matStrategy.Tween01Immediately();
        }

        private async UniTask MoveSmoothly(TourPoint point, CancellationToken cancellationToken)
        {
            // ApplyCubemap resets the fraction to 0, so the old cube is still fully shown when the
            // tween starts.
            matStrategy.ApplyCubemap(texturesBuffer, point.Position, point.Rotation);
            await UniTask.WhenAll(
                Spectator.MoveSmoothlyTo(point.Position, TourObjectConstants.TransactionDuration),
                matStrategy.Tween01(cancellationToken));
        }

        public async UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken)
        {
            if (firstPoint)
            {
                MoveImmediately(point);
                firstPoint = false;
                prevPointPosition = point.Position;
                return;
            }
            
            // Example: previous (0,0,0) and new (3,0,4) give a distance of 5; with
            // teleportationDistance 10 the move is smooth, otherwise it fades.
            var distance = (point.Position - prevPointPosition).magnitude;
            // Updated before the move runs, so a cancelled move still counts as having reached
            // this point.
            prevPointPosition = point.Position;
            
            Debug.Log($"Дистанция от предыдущей точки {distance}");

            if (distance < teleportationDistance)
            {
                await MoveSmoothly(point, cancellationToken);
            }
            else
            {
                // The screen goes black before the instant switch, so the jump is not seen.
                await fader.ToBlack();
                MoveImmediately(point);
                await fader.ToClear();
            }
        }

        public void ResetRightAxisLocalRotation()
        {
            Spectator.LayOnHorizontalPlane();
        }

        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            try
            {
                // Overwrites the buffer; the earlier textures are already held by the strategy's
                // current state.
                texturesBuffer = await assets.GetTexturesForPointAsync(point.Id, cancellationToken);
            }
            catch (Exception)
            {
                // Any failure, including cancellation, becomes an InterruptionAbortException; the
                // original exception is not kept.
                throw new InterruptionAbortException(nameof(GetInterruption));
            }
        }

        public void Dispose()
        {
            matStrategy.Dispose();
        }
    }

    public class RegularModuleMaterialStrategy : IMaterialStrategy, IDisposable
    {
        /// <summary>
        /// Used for ordinary renderers; fakes get the second material, whose culling is turned off
        /// so both faces draw.
        /// </summary>
        private readonly Material defaultMaterial;
        private readonly Material defaultMaterialForFakes;

        private DefaultStrategyUtils.MaterialState currentState;
        private DefaultStrategyUtils.MaterialState previousState;

        private readonly float fractionTweenDuration;

        private readonly Action<Texture2D[]> freeCubemaps;

        public RegularModuleMaterialStrategy(Action<Texture2D[]> freeCubemaps, float fractionTweenDuration = TourObjectConstants.TransactionDuration)
        {
            this.freeCubemaps = freeCubemaps;
            this.fractionTweenDuration = fractionTweenDuration;

            defaultMaterial = DefaultStrategyUtils.CreateMaterial();
            defaultMaterialForFakes = DefaultStrategyUtils.CreateMaterial();

            DefaultStrategyUtils.SetCulling(defaultMaterialForFakes, UnityEngine.Rendering.CullMode.Off);

            // Starts with six null textures so that the first ApplyCubemap has a previous state to
            // put in the A slots.
            currentState = new DefaultStrategyUtils.MaterialState(new Texture2D[6], Quaternion.identity, Vector3.zero);
        }

        public void Provide(MeshRenderer[] rnd, MaterialController matController)
        {
            foreach (var r in rnd)
            {
                // MaterialController.IsFake picks, for each renderer, which of the two materials
                // it shares.
                r.sharedMaterial = MaterialController.IsFake(r) ? defaultMaterialForFakes : defaultMaterial;
            }

            // A fraction of 1 shows only the B (current) cube.
            SetFraction(1);
        }

        public void ApplyCubemap(Texture2D[] texture, Vector3 position, Quaternion quaternion)
        {
            // MaterialState is a struct, so this copies the state that is about to be replaced.
            previousState = currentState;

            currentState = new DefaultStrategyUtils.MaterialState(texture, quaternion, position);
            DefaultStrategyUtils.ApplyCubemap(defaultMaterial, currentState, previousState);
            DefaultStrategyUtils.ApplyCubemap(defaultMaterialForFakes, currentState, previousState);
        }


        public async UniTask Tween01(CancellationToken cancellationToken)
        {
            await Utils.Tween.DoInOutCubicFloat(SetFraction, 0, 1, fractionTweenDuration, cancellationToken);
            // The previous textures are freed only after the blend no longer shows them.
            freeCubemaps(previousState.Textures);
        }

        public void Tween01Immediately()
        {
            SetFraction(1f);
            // Same as Tween01 without the animation: the fraction jumps straight to 1.
            freeCubemaps(previousState.Textures);
        }

        private void SetFraction(float value)
        {
            DefaultStrategyUtils.SetFraction(defaultMaterial, value);
            DefaultStrategyUtils.SetFraction(defaultMaterialForFakes, value);
        }

        public void Dispose()
        {
            // Only the current textures are freed here; the previous ones were freed when their
            // tween finished.
            freeCubemaps(currentState.Textures);
            Object.Destroy(defaultMaterial);
            Object.Destroy(defaultMaterialForFakes);
        }
    }

    public static class DefaultStrategyUtils
    {
        public struct MaterialState
        {
            public MaterialState(Texture2D[] textures, Quaternion rotation, Vector3 position)
            {
                Textures = textures;
                // The rotation is stored as a matrix because that is the form handed to the
                // shader.
                RotationMatrix = rotation.QuaternionToMatrix();
                Position = position;
            }

            public Texture2D[] Textures { get; }
            public Matrix4x4 RotationMatrix { get; }
            public Vector3 Position { get; }
        }

        private static readonly int prop_fraction = Shader.PropertyToID("Fraction");

        /// <summary>
        /// Six property IDs per side, txA0 to txA5 and txB0 to txB5, one per cube face.
        /// </summary>
        private static readonly int[] prop_texturesA =
            Enumerable.Range(0, 6).Select(i => Shader.PropertyToID($"txA{i}")).ToArray();

        private static readonly int[] prop_texturesB =
            Enumerable.Range(0, 6).Select(i => Shader.PropertyToID($"txB{i}")).ToArray();

        private static readonly int prop_matrixA = Shader.PropertyToID("mxA");
        private static readonly int prop_matrixB = Shader.PropertyToID("mxB");
        private static readonly int prop_positionA = Shader.PropertyToID("posA");
        private static readonly int prop_positionB = Shader.PropertyToID("posB");
        private static readonly int cull = Shader.PropertyToID("_Cull");

        private const string ShaderName = "Velvovex/CubemapProjector";

        public static void SetCulling(Material m, UnityEngine.Rendering.CullMode mode)
        {
            m.SetInt(cull, (int)mode);
        }

        public static void SetFraction(Material m, float value)
        {
            m.SetFloat(prop_fraction, value);
        }

        public static Material CreateMaterial()
        {
            return new Material(Shader.Find(ShaderName));
        }

        public static void ApplyCubemap(Material m, MaterialState newState, MaterialState previousState)
        {
            // Setting the fraction to 0 first means the material keeps showing the old (A) cube
            // after the swap.
            SetFraction(m, 0);
            // Both states must hold at least six textures, since each face slot is filled from
            // index 0 to 5.
            for (int i = 0; i < 6; i++)
            {
                m.SetTexture(prop_texturesA[i], previousState.Textures[i]);
                m.SetTexture(prop_texturesB[i], newState.Textures[i]);
            }

            m.SetMatrix(prop_matrixA, previousState.RotationMatrix);
            m.SetMatrix(prop_matrixB, newState.RotationMatrix);
            m.SetVector(prop_positionA, previousState.Position);
            m.SetVector(prop_positionB, newState.Position);
        }
    }
}
