/*
 * Starts and stops one tour at a time. Launch first tears down any running tour. It then builds a
 * tour object from the payload's metadata through TourBuilder, adds the optional dollhouse and
 * binocular modules, runs the tour, and announces it on OnTourChanged. The tour's interruption
 * events are forwarded to InterruptionObservable. Dispose is reached from both Launch and Stop: it
 * disposes the tour, destroys what the environment created, and announces null, so subscribers see
 * null between two tours.
 */
using System;
using UniRx;
using UnityEngine;
using UniRx.Async;
using Core.DefaultBehaviours;
using Core.TourBuilder;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using Core.Utils.TourMetaDataDeserializing;

namespace Core {
    /// <summary>
    /// Everything Launch needs: the metadata and root transform used for building, switches for the
    /// two extra modules, the resolution passed to the asset providers, and an optional field of
    /// view for the dollhouse.
    /// </summary>
    public struct TourLaunchPayload {
        public Uri RootPath { get; set; }
        public TourMetaData Meta { get; set; }
        public Transform RootTransform { get; set; }
        public bool AllowBinocular { get; set; }
        public bool AllowDollhouse { get; set; }
        public int Resolution { get; set; }
        public float? Fov { get; set; }
    }

    public class DefaultTourLauncher {
        const float DefaultSeparation = 0.065f;
        const float DefaultCameraFieldOfView = 50f;

        private ITourEnvironment environment;
        private ITourObject tourObject;
        /// <summary>
        /// Emits each newly running tour, and null whenever a tour is torn down, including at the
        /// start of every Launch.
        /// </summary>
        private Subject<ITourObject> tourChanged = new Subject<ITourObject>();
        private ReactiveCommand<bool> interruptCommand  = new ReactiveCommand<bool>();
        
        public IObservable<ITourObject> OnTourChanged { get { return tourChanged; } }
        public IObservable<bool> InterruptionObservable { get { return interruptCommand;} }


        private DefaultAssetAccessor assetAccessor;

        /// <summary>
        /// Modules must be added before Run, because Run looks up the dollhouse module once and
        /// wires its input streams around it. That is why BuildExtraModules sits between Build and
        /// Run.
        /// </summary>
        public async UniTask Launch(TourLaunchPayload payload) {
            Dispose();

            var detailsProvider = new DefaultTourDetailsProvider(payload.Meta);
            environment = new DefaultTourEnvironment(payload.RootTransform);

            // A fresh accessor is made for each launch. The same instance fills both accessor
            // parameters of the tour and dollhouse providers, and Stop drops it.
            assetAccessor = new DefaultAssetAccessor();
            var assetsProvider = new DefaultTourAssetsProvider(payload.Meta, assetAccessor, assetAccessor, payload.Resolution);
            
            //Initialize
            this.tourObject = await TourBuilder.TourBuilder.Build(detailsProvider, assetsProvider, environment);

            BuildExtraModules(tourObject, payload, environment);
            
            //Run
            tourObject.Run();
            this.tourChanged.OnNext(tourObject);
            tourObject.InterruptionObservable.Subscribe(data => {
                interruptCommand.Execute(data);    
            });
            Debug.Log(string.Format("TourLauncher :: InterruptionObservable {0}", Time.realtimeSinceStartup));
        }

        /// <summary>
        /// Overridable hook. The default adds a dollhouse only when the payload allows it and the
        /// metadata has one, and adds a binocular module whenever the payload allows it.
        /// </summary>
        protected virtual void BuildExtraModules(ITourObject tourObject, TourLaunchPayload payload, ITourEnvironment environment) {
            if (payload.AllowDollhouse && payload.Meta.HasDollhouse) {
                var dollhouseAssetProvider = new DefaultDollhouseModuleAssetsProvider(assetAccessor, assetAccessor, payload.Meta);
                // The field of view falls back to 50 when the payload gives none. The mesh bounds
                // are read from the tour's mesh, so the builder must have set it by now.
                var dollhouseModule = new DollhouseModule(tourObject, payload.Fov ?? DefaultCameraFieldOfView,
                    tourObject.GetMeshBoundaries(), dollhouseAssetProvider, environment);
                tourObject.AddModule(dollhouseModule);
            }
            
            if (payload.AllowBinocular) {
                Debug.Log($"Истинная бинокулярность {payload.Meta.HasBinocular}");
                // When the metadata has no binocular data, the module is still added, with a null
                // assets provider.
                var binocularAssetProvider = payload.Meta.HasBinocular ?
                    new DefaultBinocularTourAssetsProvider(payload.Meta, assetAccessor, payload.Resolution) :
                    null;
                var binocularModule = new BinocularModule(tourObject,
                    environment,
                    "binocularLeft",
                    "binocularRight",
                    binocularAssetProvider);
                tourObject.AddModule(binocularModule);
                
                // A separation of 0.065 is applied only after the module is registered with the
                // tour.
                binocularModule.SetSeparation(DefaultSeparation);
            }
        }

        public virtual UniTask Stop() {
            assetAccessor = null;
            Dispose();
            return UniTask.CompletedTask;
        }
        /// <summary>
        /// On the first Launch both fields are still null, so this only emits null.
        /// </summary>
        protected virtual void Dispose() {
            tourObject?.Dispose();
            environment?.DestroyEverythingCreated();
            tourObject = null;
            this.tourChanged.OnNext(tourObject);
        }
    }
}
