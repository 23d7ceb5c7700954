/*
 * Builds and runs a tour from the current metadata and tears it down again. Launch disposes any
 * previous tour, then builds the new one through TourBuilder using the caching accessor for
 * assets. It adds dollhouse, binocular and audio modules when the metadata or headset call for
 * them, configures teleport and fading, runs the tour and publishes it on OnTourChanged. Dispose
 * publishes null instead. Stopwatch logs time the stages, and the tour's interruptions are
 * forwarded to InterruptionObservable.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.DefaultBehaviours;
using Core.TourBuilder;
using Core.TourModules.AudioModule;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using Core.TourModules.RegularModule;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using Domain.Contracts;
using Domain.Entities;
using UniRx;
using UnityEngine;
using UniRx.Async;

using System.Diagnostics;
using System.Linq;
using App.Violation;
using Binocular = Core.TourModules.BinocularModule.BinocularModule;
using Debug = UnityEngine.Debug;

namespace App.Gateways.TourLauncher
{
    public class TourLauncher : MonoBehaviour, ITourLauncherService, IInterruptionNotificator
    {
        /// <summary>
        /// Creates game objects under the launcher's transform for the tour and remembers each one,
        /// so DestroyEverythingCreated can destroy them all.
        /// </summary>
        public class MyEnvironment : ITourEnvironment
        {
            private readonly Transform      root;
            private readonly Queue<GameObject> objects = new Queue<GameObject>();

            public MyEnvironment(Transform root)
            {
                this.root = root;
            }
            public GameObject CreateGameObject(string name)
            {
                var go = new GameObject(name);
                go.transform.parent = root;
                objects.Enqueue(go);
                return go;
            }
            public void DestroyEverythingCreated()
            {
                foreach (var o in objects)
                {
                    GameObject.Destroy(o);
                }
            }
        }

        /// <summary>
        /// Lets the regular module fade through the cam box controller.
        /// </summary>
        private class Fader : IFader
        {
            private readonly CamBoxController camBoxController;

            public Fader(CamBoxController camBoxController)
            {
                this.camBoxController = camBoxController;
            }
            public UniTask ToBlack() => camBoxController.ToBlack();
            public UniTask ToClear() => camBoxController.ToClear();
        }
        
        /// <summary>
        /// Starting eye separation for the binocular module.
        /// </summary>
        private const float DefaultSeparation = 0.065f;
        
        [Zenject.Inject] private ICurrentMetaRepository    metaRepository;
        [Zenject.Inject] private HasHeadsetRepository      hasHeadsetRepository;
        [Zenject.Inject] private IsDemoTourService         IsDemoTourService;
        [SerializeField] private CamBoxController          camBoxController;
        [Zenject.Inject] private CacheSupportAssetAccessor cacheSupportAssetAccessor;

        private ITourEnvironment environment;
        private ITourObject      tourObject;

        private ReactiveCommand<bool>         interruptCommand = new ReactiveCommand<bool>();
        private Subject<ITourObject>          tourChanged      = new Subject<ITourObject>();
        public  IObservable<bool>             InterruptionObservable => interruptCommand;
        public  IObservable<ITourObject>      OnTourChanged          => tourChanged;
        public  TourMetaData                  CurrentMetaData        { get; private set; }
        public  UnityEngine.Camera            cameraForFov;

        public async UniTask<ITourObject> Launch()
        {
            // Tearing down first also emits null, so subscribers pass through the lobby state
            // before the new tour arrives.
            Dispose();

            var sw = Stopwatch.StartNew();

            CurrentMetaData = metaRepository.Get();

			var tourDetailsProvider = new DefaultTourDetailsProvider(CurrentMetaData);
			// The highest listed resolution is used for all tour and binocular assets; Max throws
			// if the list is empty.
			var resolution = CurrentMetaData.Resolutions.Max();
			// The caching accessor fills two accessor parameters because it implements several
			// IAccessor interfaces.
			var tourAssetsProvider = new DefaultTourAssetsProvider(CurrentMetaData, cacheSupportAssetAccessor, cacheSupportAssetAccessor, resolution);
            environment = new MyEnvironment(transform);
            sw.Stop();
            UnityEngine.Debug.Log($"Stopwatch :: A :: {sw.ElapsedMilliseconds}ms");
            sw.Restart();

            tourObject = await TourBuilder.Build(tourDetailsProvider, tourAssetsProvider, environment);
            sw.Stop();
            UnityEngine.Debug.Log($"Stopwatch :: B :: {sw.ElapsedMilliseconds}ms");
            sw.Restart();
            if (CurrentMetaData.HasDollhouse)
            {
                var dollhouseModuleAssetsProvider = new DefaultDollhouseModuleAssetsProvider(cacheSupportAssetAccessor, cacheSupportAssetAccessor, CurrentMetaData);
                // The dollhouse takes cameraForFov's field of view and the tour's mesh boundaries.
                var dollhouseModule = new DollhouseModule(tourObject, cameraForFov.fieldOfView, tourObject.GetMeshBoundaries(), dollhouseModuleAssetsProvider, environment);
                tourObject.AddModule(dollhouseModule);
            }

            if (hasHeadsetRepository.Has)
            { 
                Debug.Log($"Истинная бинокулярность {CurrentMetaData.HasBinocular}");
                // Added only when a headset is present. Without binocular data the module gets no
                // assets provider, and its separation starts at 0.065.
                var binocularModule = new Binocular(tourObject, environment, "binocularLeft", "binocularRight", CurrentMetaData.HasBinocular ? new DefaultBinocularTourAssetsProvider(CurrentMetaData, cacheSupportAssetAccessor, resolution) : null);
                tourObject.AddModule(binocularModule);
                binocularModule.SetSeparation(DefaultSeparation);
            }


            if (CurrentMetaData.Audio != null)
            {
                var audioModuleAssetsProvider = new DefaultAudioModuleAssetsProvider(cacheSupportAssetAccessor);
                var audioModule = new AudioModule(CurrentMetaData.Audio, audioModuleAssetsProvider);
                tourObject.AddModule(audioModule);
            }
            sw.Stop();
            UnityEngine.Debug.Log($"Stopwatch :: C :: {sw.ElapsedMilliseconds}ms");
            
            sw.Restart();
            
            var regularModule = tourObject.GetModule<RegularModule>();
            // With teleport disabled in configuration the distance is float.MaxValue; otherwise it
            // comes from the teleport distance setting.
            regularModule.teleportationDistance = Configuration.Value<bool>(Cfg.Teleport) ? Configuration.Value<float>(Cfg.TeleportDistance) : float.MaxValue;
            regularModule.fader = new Fader(camBoxController);
            // All modules and settings are in place before Run is called and before subscribers
            // hear of the tour.
            tourObject.Run();
            tourChanged.OnNext(tourObject);
            sw.Stop();
            UnityEngine.Debug.Log($"Stopwatch :: D :: {sw.ElapsedMilliseconds}ms");

            // Each interruption value from the tour is re-emitted through interruptCommand.
            tourObject.InterruptionObservable.Subscribe(data =>
            {
                this.interruptCommand.Execute(data);
            });
            Debug.Log($"TourLauncher :: InterruptionObservable {Time.realtimeSinceStartup}");
            return tourObject;
        }

        public UniTask Stop()
        {
            Dispose();
            return UniTask.CompletedTask;
        }

        public void Dispose()
        {
            // The null-conditional calls do nothing when no tour was launched, yet null is still
            // published every time.
            tourObject?.Dispose();
            environment?.DestroyEverythingCreated();
            tourObject = null;
            tourChanged.OnNext(tourObject);
            CurrentMetaData = null;
        }
    }
}
