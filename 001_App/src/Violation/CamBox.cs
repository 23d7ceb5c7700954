/*
 * Renders a box whose material samples six faces loaded from streaming assets. It moves between
 * three looks set by the shader's _Alpha and _Black values: Cubemap uses 1 and 0, Black uses 1 and
 * 1, and Clear uses 0 and 0. To runs an animated transition awaited on FixedUpdate, and
 * ImmediatelyTo snaps at once. The methods share currentState, nextState and cts, so a new request
 * can cut a running fade short and first finish it at its target.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Utils;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Networking;

namespace App.Violation
{
    public class CamBox : MonoBehaviour
    {
        /// <summary>
        /// DefaultStrategyShaderState built with "A" also yields "posA". Update therefore
        /// overwrites the position that ApplyCubemap set, every frame, with the current transform
        /// position.
        /// </summary>
        private readonly int prop_position = Shader.PropertyToID("posA");
        private readonly int prop_black = Shader.PropertyToID("_Black");
        private readonly int prop_alpha = Shader.PropertyToID("_Alpha");

        private Material material;
        [SerializeField] private string extra;

        private DefaultStrategyShaderState stA;

        private float black;
        private float alpha;
        public BoxState currentState = BoxState.None;
        public BoxState nextState = BoxState.None;
        public CancellationTokenSource cts;

        /// <summary>
        /// Loads the faces one at a time, awaiting each request before the next, so element i holds
        /// "{extra}/i.png".
        /// </summary>
        private async UniTask<Texture2D[]> GetStreamingCubemap()
        {
            var texture2Ds = new Texture2D[6];
            for (var i = 0; i < 6; i++)
            {
                Texture2D texture2D;
                using (var request = UnityWebRequestTexture.GetTexture(Path.Combine(Application.streamingAssetsPath, $"{extra}/{i}.png")))
                {
                    await request.SendWebRequest();

                    texture2D = DownloadHandlerTexture.GetContent(request);
                }
                // Clamp keeps sampling at a face's edge from wrapping around to the opposite edge.
                texture2D.wrapMode = TextureWrapMode.Clamp;

                texture2Ds[i] = texture2D;
            }

            return texture2Ds;
        }

        /// <summary>
        /// The getter returns the cached field and not the material value, so FadeTo's get sees
        /// whatever was last set through this property.
        /// </summary>
        public float Black
        {
            get => black;
            set
            {
                material.SetFloat(prop_black, value);
                black = value;
            }
        }

        public float Alpha
        {
            get => alpha;
            set
            {
                material.SetFloat(prop_alpha, value);
                alpha = value;
            }
        }

        public bool IsCubemapReady { get; private set; }

        private void Update()
        {
            material.SetVector(prop_position, transform.position);
        }

        /// <summary>
        /// Moves the value by a fixed step on each resumption until it passes target, then snaps to
        /// target and calls finish. For example, going from 1 to 0 with step 0.02 takes about 50
        /// steps. When the value already equals target, the method ends at once without calling
        /// finish.
        /// </summary>
        private System.Collections.IEnumerator FadeTo(Action<float> set, Func<float> get, float target, float step, Action finish = null)
        {
            var currentValue = get();

            if (currentValue > target)
            {
                while (currentValue > target)
                {
                    currentValue -= step;
                    set(currentValue);
                    yield return null;
                }
            }
            else if (currentValue < target)
            {
                while (currentValue < target)
                {
                    currentValue += step;
                    set(currentValue);
                    yield return null;
                }
            }
            else
            {
                yield break;
            }

            set(target);
            finish?.Invoke();
        }

        /// <summary>
        /// Returns null when state is already current or no path exists, as from or toward None.
        /// Cubemap and Black fade _Black at full alpha. Any move to or from Clear snaps _Black
        /// first and then fades _Alpha. That snap happens when this method is called, before the
        /// enumerator runs.
        /// </summary>
        public System.Collections.IEnumerator GetTransition(BoxState state)
        {
            if (currentState == state) return null;

            switch (state)
            {
                case BoxState.Cubemap:
                    switch (currentState)
                    {
                        case BoxState.Black:
                            return FadeTo(val => Black = val, () => Black, 0f, Time.deltaTime);
                        case BoxState.Clear:
                            Black = 0f;
                            return FadeTo(val => Alpha = val, () => Alpha, 1f, Time.deltaTime);
                    }

                    break;

                case BoxState.Black:

                    switch (currentState)
                    {
                        case BoxState.Cubemap:
                            return FadeTo(val => Black = val, () => Black, 1f, Time.deltaTime);
                        case BoxState.Clear:
                            Black = 1f;
                            return FadeTo(val => Alpha = val, () => Alpha, 1f, Time.deltaTime);
                    }

                    break;

                case BoxState.Clear:

                    switch (currentState)
                    {
                        case BoxState.Cubemap:
                            Black = 0f;
                            return FadeTo(val => Alpha = val, () => Alpha, 0f, Time.deltaTime);
                        case BoxState.Black:
                            Black = 1f;
                            return FadeTo(val => Alpha = val, () => Alpha, 0f, Time.deltaTime);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Cancels any running fade first so that it cannot write over these values. None is
        /// rejected and throws.
        /// </summary>
        public void ImmediatelyTo(BoxState state)
        {
            SafeCancel();

            switch (state)
            {
                case BoxState.Cubemap:
                    Alpha = 1f;
                    Black = 0f;
                    break;
                case BoxState.Black:
                    Alpha = 1f;
                    Black = 1f;
                    break;
                case BoxState.Clear:
                    Alpha = 0f;
                    Black = 0f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            currentState = state;
        }

        /// <summary>
        /// Cancelling before calling ImmediatelyTo stops recursion. ImmediatelyTo calls SafeCancel
        /// again, sees the token already cancelled and returns. The interrupted fade is then
        /// completed at the target it was heading to.
        /// </summary>
        private void SafeCancel()
        {
            if (null == cts || cts.IsCancellationRequested) return;

            cts.Cancel();
            ImmediatelyTo(nextState);
            cts = null;
        }

        /// <summary>
        /// If GetTransition finds no path, the call returns and currentState is unchanged. For
        /// example, a second To(Black) during a fade to Black snaps to Black and then returns. A
        /// fade cancelled by a later call ends quietly here, because SafeCancel has already applied
        /// its target.
        /// </summary>
        public async UniTask To(BoxState state)
        {
            SafeCancel();

            var enumerator = GetTransition(state);
            if (null == enumerator) return;

            try
            {
                // The fade runs on FixedUpdate timing yet steps by Time.deltaTime read when
                // GetTransition ran.
                cts = new CancellationTokenSource();
                nextState = state;
                await enumerator.ConfigureAwait(PlayerLoopTiming.FixedUpdate, cts.Token);
                // After a normal finish cts stays set, so the next SafeCancel cancels it and
                // reapplies nextState, which by then equals currentState.
                currentState = nextState;
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The code before the await runs within Awake. When Awake returns, the material is in
        /// place and the state is Black. IsCubemapReady stays false until the faces have loaded.
        /// </summary>
        private async void Awake()
        {
            material = new Material(Shader.Find("Velvovex/LobbyBoxShader"));
            GetComponent<Renderer>().material = material;

            stA = new DefaultStrategyShaderState("A");

            // Culling front faces draws the box's inner faces, which is what a camera inside the
            // box sees.
            material.SetInt("_Cull", (int) UnityEngine.Rendering.CullMode.Front);
            material.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Geometry + 1;
            ImmediatelyTo(BoxState.Black);

            var texture2Ds = await GetStreamingCubemap();

            ApplyCubemap(texture2Ds, transform.position);
        }

        /// <summary>
        /// Also callable from outside with other faces. It marks the box ready and binds the
        /// textures, an identity rotation matrix and the given position to the "A" properties.
        /// </summary>
        public void ApplyCubemap(Texture2D[] texture, Vector3 position)
        {
            IsCubemapReady = true;

            stA.textureArray = texture;
            stA.matrix = CoreExtensions.QuaternionToMatrix(Quaternion.identity);
            stA.position = position;

            for (var i = 0; i < 6; i++)
            {
                material.SetTexture(stA.prop_textureArray[i], stA.textureArray[i]);
            }

            material.SetMatrix(stA.prop_matrix, stA.matrix);
            material.SetVector(stA.prop_position, stA.position);
        }

        /// <summary>
        /// None only serves as the starting value of currentState and nextState; ImmediatelyTo
        /// rejects it.
        /// </summary>
        public enum BoxState
        {
            Cubemap,
            Black,
            Clear,
            None
        }

        /// <summary>
        /// Holds shader property IDs built from a name suffix; "A" gives txA0 to txA5, mxA and
        /// posA. Because stA is a field, ApplyCubemap's writes through it change the stored struct.
        /// </summary>
        private struct DefaultStrategyShaderState
        {
            public readonly int[] prop_textureArray;
            public readonly int prop_matrix;
            public readonly int prop_position;

            public Texture2D[] textureArray;
            public Matrix4x4 matrix;
            public Vector3 position;

            public DefaultStrategyShaderState(string name)
            {
                prop_textureArray = Enumerable.Range(0, 6)
                    .Select(i => Shader.PropertyToID($"tx{name}{i}"))
                    .ToArray();
                prop_matrix = Shader.PropertyToID($"mx{name}");
                prop_position = Shader.PropertyToID($"pos{name}");

                textureArray = new Texture2D[6];
                matrix = Matrix4x4.identity;
                position = Vector3.zero;
            }
        }
    }
}
