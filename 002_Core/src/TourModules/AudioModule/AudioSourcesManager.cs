/*
 * Keeps one AudioSource per library clip, created lazily on first use by loading the clip through
 * the asset provider. Looped playback runs as a chain of delays for each key, and each chain has
 * its own cancellation source. Play, Pause and a new PlayLoop cancel a key's chain, and Dispose
 * frees all clips, destroys the source objects and cancels every chain. The public playback
 * methods are async void, so callers cannot await them or catch their exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.AudioModule
{
    public class AudioSourcesManager : IDisposable
    {
        private readonly IAudioModuleAssetsProvider assets;
        private readonly Dictionary<string, TourAudio> tourAudio;
        /// <summary>
        /// Cache of created sources keyed by clip name; a key appears only after its clip has
        /// loaded.
        /// </summary>
        private readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();
        /// <summary>
        /// Holds at most one loop chain per key. Dispose sets it to null, and GetSource treats that
        /// null as the disposed marker.
        /// </summary>
        private Dictionary<string, CancellationTokenSource> cts = new Dictionary<string, CancellationTokenSource>();
        private bool mute;
        
        public AudioSourcesManager(Dictionary<string, TourAudio> tourAudio, IAudioModuleAssetsProvider assets)
        {
            this.tourAudio = tourAudio;
            this.assets = assets;

            // Aggregate without a seed throws on an empty sequence, so the library must hold at
            // least one entry.
            var keys = tourAudio.Keys.Aggregate((x, y) => $"{x}, {y}");
            Debug.Log($"Библиотека звуков тура : {keys}");
        }

        private async UniTask<AudioSource> GetSource(string name)
        {
            if (sources.ContainsKey(name))
                return sources[name];

            // A name outside the library gives null, and every caller then returns without acting.
            if (!tourAudio.ContainsKey(name))
                return null;

            var clipRecord = tourAudio[name];

            Debug.Log($"Create source and clip ({name})");
            var clip = await assets.GetClip(clipRecord.Url);
            if (clip == null)
                return null;

            // A manager disposed during the load keeps no new source, and the clip goes back.
            if (cts == null)
            {
                assets.FreeClip(clip);
                return null;
            }

            // Checked again after the await because another call for the same key may have created
            // the source meanwhile, which would make Add throw; the clip loaded twice goes back.
            if (sources.ContainsKey(name))
            {
                assets.FreeClip(clip);
                return sources[name];
            }
            
            var source = new GameObject().AddComponent<AudioSource>();
            source.clip = clip;
            // A new source takes the current mute state, because the Mute setter only reaches
            // sources that already exist.
            source.mute = Mute;
            sources.Add(name, source);

            return source;
        }
            
        /// <summary>
        /// Lists every library key, whether or not its source has been created.
        /// </summary>
        public IEnumerable<string> Clips => 
            tourAudio.Select(pair => pair.Key);

        private static float TimeToFinish(AudioSource source)
        {
            // Seconds left in the current pass; for example, a 10 s clip at time 3 gives 7.
            return source.clip.length - source.time;
        }

        private void CancelLooping(string audioKey)
        {
            if (!cts.ContainsKey(audioKey))
                return;
            
            cts[audioKey].Cancel();
            cts.Remove(audioKey);
        }

        private CancellationToken CreateLooping(string audioKey)
        {
            // Cancelling first keeps Add from throwing on a key that already has a chain.
            CancelLooping(audioKey);
            
            var cancellationTokenSource = new CancellationTokenSource();
            cts.Add(audioKey, cancellationTokenSource);

            return cancellationTokenSource.Token;
        }
        
        public async void PlayLoop(string audioKey, float pause = 0f)
        {
            var source = await GetSource(audioKey);
            if (source == null) return;
            
            // A source that is already playing is left alone, so a loop started mid-play waits out
            // the rest of the pass.
            if (!source.isPlaying)
                source.Play();

            var token = CreateLooping(audioKey);
            
            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(TimeToFinish(source)),
                    cancellationToken: token);
                await UniTask.Delay(TimeSpan.FromSeconds(pause),
                    cancellationToken: token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            
            // After the wait the clip has ended, so this call starts it again and creates a fresh
            // chain. For example, a 10 s clip with a pause of 2 restarts every 12 s.
            PlayLoop(audioKey, pause);
        }
        
        public async void Play(string audioKey)
        {
            var source = await GetSource(audioKey);
            if (source == null) return;
            
            // Stopping the chain lets the clip end after its current pass.
            CancelLooping(audioKey);
            
            if (!source.isPlaying)
                source.Play();
        }
            
        public async void Pause(string audioKey)
        {
            var source = await GetSource(audioKey);
            if (source == null) return;
            
            source.Pause();
            CancelLooping(audioKey);
        }

        public async void SetVolume(string audioKey, float volume)
        {
            var source = await GetSource(audioKey);
            if (source == null) return;

            // For example, 1.5 becomes 1 and -0.2 becomes 0.
            source.volume = Mathf.Clamp01(volume);
        }

        public bool Mute
        {
            get => mute;
            set
            {
                mute = value;
                foreach (var audioSource in sources)
                {
                    audioSource.Value.mute = value;
                }
            }
        }

        public void Dispose()
        {
            foreach (var audio in sources.Values)
            {
                assets.FreeClip(audio.clip);
                GameObject.Destroy(audio.gameObject);
            }

            foreach (var cancellation in cts.Values)
            {
                cancellation.Cancel();
            }
             
            cts.Clear();
            // From here on the null tells loads still running in GetSource to free their clip.
            cts = null;
        }
    }
}
