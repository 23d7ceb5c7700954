/*
 * Drives tour sound point by point. On each interruption it pauses every library clip the point
 * does not list, then sets the volume of each listed clip and either loops it with a gap or plays
 * it once. Each option is taken from the point's override, then from the library record, then from
 * a default. Calls to AudioSourcesManager are not awaited, so clips may still be loading when
 * GetInterruption returns.
 */
using System.Collections.Generic;
using System.Linq;
using Core.TourBuilder;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.AudioModule
{
    public class AudioModule : IInterruptorModule
    {
        private readonly Dictionary<string, TourAudio> tourAudio;
        private readonly AudioSourcesManager audioManager;

        private Dictionary<string, TourAudioOptions?> currentOptions;
        
        public bool Mute
        {
            get => audioManager.Mute;
            set => audioManager.Mute = value;
        }
        
        /// <summary>
        /// For example, a null override with library loop true gives true, while an override loop
        /// of false beats a library true. With neither set, the clip does not loop.
        /// </summary>
        private bool LoopOption(string audioKey)
        {
            var optionsOverride = currentOptions[audioKey];
            if (optionsOverride?.loop != null)
                return optionsOverride.Value.loop.Value;
            
            var optionsFromJson = tourAudio[audioKey].options;
            if (optionsFromJson.loop != null)
                return optionsFromJson.loop.Value;
            
            return false;
        }
        
        /// <summary>
        /// The gap in seconds after each pass of a looped clip. It defaults to 0, so the loop
        /// restarts at once.
        /// </summary>
        private float PauseOption(string audioKey)
        {
            var optionsOverride = currentOptions[audioKey];
            if (optionsOverride?.pause != null)
                return optionsOverride.Value.pause.Value;
                
            var optionsFromJson = tourAudio[audioKey].options;
            if (optionsFromJson.pause != null)
                return optionsFromJson.pause.Value;
            
            return 0;
        }

        /// <summary>
        /// Defaults to full volume 1; the manager clamps the value to 0..1.
        /// </summary>
        private float VolumeOption(string audioKey)
        {
            var optionsOverride = currentOptions[audioKey]; 
            if (optionsOverride?.volume != null)
                return optionsOverride.Value.volume.Value;
            
            var optionsFromJson = tourAudio[audioKey].options;
            if (optionsFromJson.volume != null)
                return optionsFromJson.volume.Value;

            return 1;
        }
        
        public async UniTask GetInterruption(TourPoint point, System.Threading.CancellationToken cancellationToken)
        {
            // A point without audio pauses every clip in the library. For a clip not yet loaded,
            // Pause loads it first through GetSource.
            if (!point.HasAudio)
            {
                foreach (var key in audioManager.Clips)
                {
                    audioManager.Pause(key);
                }

                return;
            }

            // Stored so the option helpers can index it by key. A listed key must also be in the
            // library whenever an option falls through to the library record, because tourAudio is
            // indexed directly.
            currentOptions = point.AudioOptions;

            var toPause = audioManager.Clips.Where(name => !currentOptions.ContainsKey(name));
            
            
            foreach (var audioKey in toPause)
            {
                audioManager.Pause(audioKey);
            }
            
            foreach (var keyValuePair in currentOptions)
            {
                var audioKey = keyValuePair.Key;
                
                audioManager.SetVolume(audioKey, VolumeOption(audioKey));    
                
                Debug.Log($"Point[{point.Id}]({keyValuePair.Key}){(keyValuePair.Value == null ? "Сток" : "Оверрайд")}");
                
                if (LoopOption(audioKey))
                {
                    audioManager.PlayLoop(audioKey, PauseOption(audioKey));
                    continue;
                }

                audioManager.Play(audioKey);
            }
        }

        public AudioModule(Dictionary<string, TourAudio> tourAudio, IAudioModuleAssetsProvider assets)
        {
            audioManager = new AudioSourcesManager(tourAudio, assets);
            this.tourAudio = tourAudio;
        }

        public void Dispose()
        {
           audioManager?.Dispose(); 
        }
    }
}
