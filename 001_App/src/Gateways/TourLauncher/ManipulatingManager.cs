/*
 * Drives the spectator rig in one of two modes. In VR, the left and right eye cameras render
 * through a binocular sub-spectator in the lobby, or through the tour's binocular module during a
 * tour. In TV, only the main camera and the mouse manipulator are used. Tour changes from
 * TourLauncher arrive in OnTourChanged, which binds the minimap, reticle and error toasts and maps
 * input for the current mode. Each kind of binding lives in its own CompositeDisposable, and
 * clearing it releases cameras or input before another owner takes them.
 */
using System;
using App.Gateways.TourLauncher.Mappers;
using App.Gateways.TourLauncher.Reticle;
using App.Gateways.TourLauncher.Vr;
using App.Presentation;
using App.Presentation.Minimap;
using App.Presentation.ToastComponent;
using Core;
using Core.TourModules.RegularModule;
using Domain.UseCases;
using UniRx;
using UnityEngine;
using Zenject;
using Binocular = Core.TourModules.BinocularModule.BinocularModule;

namespace App.Gateways.TourLauncher
{
    public class ManipulatingManager : MonoBehaviour
    {
        public readonly ReactiveProperty<bool> ViewMode = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Lobby bindings of the eye and main cameras to binspec; cleared whenever a tour's
        /// binocular module takes the cameras or TV mode starts.
        /// </summary>
        public CompositeDisposable eyesDisposable = new CompositeDisposable();
        private CompositeDisposable tourChangedToSomeDisposable = new CompositeDisposable();
        private CompositeDisposable ViewModeSub = new CompositeDisposable();

        public Camera left;
        public Camera right;
        public Camera main;
        public ManipulatorVR manVr;
        public ManipulatorTV manTv;

        /// <summary>
        /// Input mappings made by TvMapper and VrMouseMapper for the current tour; the mappers
        /// replace them through ref, and they are cleared on leaving that mode or the tour.
        /// </summary>
        public CompositeDisposable tvMap;
        public CompositeDisposable vrMap;
        public TourLauncher launcher;
        private ITourObject tourObject;
        private bool isVr;

        public bool IsInVr => isVr;
        public bool IsLobby => tourObject == null;
        public const float DefaultBinocularSeparation = 0.065f;
        /// <summary>
        /// Bindings of the cameras to the tour's binocular module; filled only in VR during a tour.
        /// </summary>
        private CompositeDisposable binocularDisposable;
        public Core.TourModules.BinocularModule.BinocularSubSpectator binspec;

        [Inject] private FrontSpaceRouter frontSpaceRouter;

        [SerializeField] private GameObject controllersRoot;
        [SerializeField] private ReticleController reticleController;
        private IDisposable reticleSetCrossIconSubscription;

        [Inject] private GetPreviewImageUseCase getPreviewImageUseCase; 
        [SerializeField] public MinimapWrapper tvMinimapWrapper;
        [SerializeField] public MinimapWrapper vrMinimapWrapper;
        private MinimapDataSource minimapDataSource;

        public Transform lobbyMainCamHook;
        public Transform playerMainCamHook;

        private void Start()
        {
            // The disposables are created before Switch because a switch may clear them. isVr is
            // still false here, so the rig starts in TV mode in the lobby.
            binspec.Separation = DefaultBinocularSeparation;
            binocularDisposable = new CompositeDisposable();
            tvMap = new CompositeDisposable();
            vrMap = new CompositeDisposable();
            Switch(isVr);
            launcher.OnTourChanged.Subscribe(OnTourChanged);
            HookMainCam(lobbyMainCamHook);
        }

        public void DisableEyes()
        {
            left.gameObject.SetActive(false);
            right.gameObject.SetActive(false);
        }

        public void EnableEyes()
        {
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(true);
        }

        public void EnableReticle() => reticleController.Enable();

        public void DisableReticle() => reticleController.Disable();

        private void HandleReticleSkipSubscription(bool tourIsNull)
        {
            if (tourIsNull)
            {
                reticleSetCrossIconSubscription?.Dispose();
                reticleSetCrossIconSubscription = null;
                return;
            }

            reticleSetCrossIconSubscription?.Dispose();
            // This reads tourObject, so OnTourChanged must assign it before calling here. Each
            // skip transaction switches the reticle to its cross icon.
            reticleSetCrossIconSubscription = tourObject.SkipTransactionObservable.Subscribe((point) =>
            {
                Debug.Log($"Manman :: SkipTransactionObservable.Subscribe ({point.Id})");
                reticleController.View.SetCrossIcon();
            });
        }

        private void SetMinimapDataSource(MinimapDataSource source)
        {
            this.minimapDataSource = source;
            tvMinimapWrapper.DataSource.Value = this.minimapDataSource;
            vrMinimapWrapper.DataSource.Value = this.minimapDataSource;
            manVr.minimap = minimapDataSource;
        }

        public void OnTourChanged(ITourObject t)
        {
            tourObject = t;
            HandleReticleSkipSubscription(t == null);
            
            // A null tour means a return to the lobby. Tour bindings and mappings are dropped, the
            // rig is reset to the origin, and Switch rebinds the lobby cameras for the current
            // mode.
            if (IsLobby)
            {
                SetMinimapDataSource(null);
                if (isVr)
                {
                    // The old tour's binocular module gives the eye cameras back.
                    binocularDisposable.Clear();
                    manVr.UnMap();
                    vrMap.Clear();
                }
                else
                {
                    tvMap.Clear();
                    main.transform.localRotation = Quaternion.identity;
                }

                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                // Error-toast subscriptions are dropped only here. Launch disposes the old tour
                // and emits null before each new one, so a lobby pass always comes between tours.
                tourChangedToSomeDisposable.Clear();
                Switch(isVr);
            }
            else
            {
                try
                {
                    // The minimap source is built from the launcher's current metadata. A failure
                    // is logged and rethrown, which leaves the rest of the tour setup undone.
                    SetMinimapDataSource(new MinimapDataSource(launcher.CurrentMetaData, getPreviewImageUseCase.ExecuteAsync));
                }
                catch (System.Exception e)
                {
                    Debug.Log("Писец");
                    Debug.LogException(e);
                    throw;
                }
                tourObject.ErrorObservable.Subscribe(exception =>
                {
                    Toast.ErrorToast(exception.Message, Toast.Short).Show();
                }).AddTo(tourChangedToSomeDisposable);
                // The tour is attached to this rig's transform before input is mapped for the
                // mode.
                tourObject.AttachToSpectator(transform);
                
                if (isVr)
                    TourVrMode();
                else
                    TvMapper.Map(tourObject, manTv, minimapDataSource, ref tvMap);
            }

            // The main camera's local pose is copied from the lobby hook or the player hook, after
            // the mode-specific resets above.
            HookMainCam(IsLobby ? lobbyMainCamHook : playerMainCamHook);
        }

        private void HookMainCam(Transform hook)
        {
            var transform = main.transform;
            transform.localPosition = hook.localPosition;
            transform.localRotation = hook.localRotation;
        }

        private void TourVrMode()
        {
            // The lobby binding is released first, so binspec lets go of the eye cameras before
            // the binocular module takes them.
            eyesDisposable.Clear();
            var binocular = tourObject.GetModule<Binocular>();
            binocularDisposable.Add(binocular.SetEyesCameras(left, right));
            binocularDisposable.Add(binocular.SetMainDisplayCamera(main));
            manVr.Map(tourObject);
            VrMouseMapper.Map(tourObject, manTv, ref vrMap);
            // Any TV mapping is dropped, since VR input now drives the tour.
            tvMap.Clear();
            tourObject?.GetModule<RegularModule>()?.ResetRightAxisLocalRotation();
        }

        public void Switch(bool isVr)
        {
            this.isVr = isVr;
            if (isVr)
            {
                EnableEyes();
                controllersRoot.SetActive(true);
                if (IsLobby)
                {
                    // Cleared first, so repeated Switch calls in the lobby keep a single set of
                    // bindings.
                    eyesDisposable.Clear();
                    eyesDisposable.Add(binspec.SetEyes(left, right));
                    eyesDisposable.Add(binspec.SetMainDisplay(main));
                    main.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    TourVrMode();
                }
            }
            else
            {
                DisableEyes();
                controllersRoot.SetActive(false);
                eyesDisposable.Clear();
                main.transform.localRotation = Quaternion.identity;

                if (!IsLobby)
                {
                    // Leaving VR during a tour releases the binocular module's cameras and the VR
                    // mappings, and maps the mouse manipulator instead.
                    binocularDisposable.Clear();
                    TvMapper.Map(tourObject, manTv, minimapDataSource, ref tvMap);
                    manVr.UnMap();
                    vrMap.Clear();
                    tourObject?.GetModule<RegularModule>()?.ResetRightAxisLocalRotation();
                }
            }
        }

        public void Switch()
        {
            isVr = !isVr;
            Switch(isVr);
        }

        public void Update()
        {
            // Each press of F1 toggles between VR and TV.
            if (Input.GetKeyDown(KeyCode.F1))
                Switch();
        }
    }
}
