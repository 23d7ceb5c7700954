/*
 * Drives a tour from two VR controllers. Start attaches the pointer to the right controller. A
 * trigger on the controller holding the pointer fires the shot command with the pointed location
 * unless it is over UI, while a trigger on the other controller moves the pointer there. Map
 * forwards shots to the tour, lets the rig root follow the spectator and turns the view while a
 * DPad side is held; UnMap undoes this. Each time play begins, button hints are shown for each
 * controller until its first input.
 */
using System;
using App.Gateways.VrStuff;
using App.Gateways.VrStuff.Hints;
using App.Presentation;
using App.Presentation.Minimap;
using Core;
using Core.TourBuilder;
using Core.TourModules.RegularModule;
using UniRx;
using UnityEngine;
using UnityEngine.XR;
using Zenject;

namespace App.Gateways.TourLauncher.Vr
{
    public class ManipulatorVR : MonoBehaviour
    {
        public VrController leftCtrl;
        public VrController rightCtrl;
        public Pointer pointer;

        public IMinimapDataSource minimap;
        
        public VrMinimapChin vrMinimapChin;


        /// <summary>
        /// Lives across Map calls; each mapping's subscription to it sits in map, so remapping
        /// detaches the previous tour.
        /// </summary>
        private readonly ReactiveCommand<Vector3> shot = new ReactiveCommand<Vector3>();

        private class AzimuthManipulation
        {
            private int clockwiseRotation;
            private float clockwiseRotationTime;

            /// <summary>
            /// Left sets direction -1 and Right sets +1, and each press restarts the ramp; None
            /// stops the turning. Every frame the elapsed time grows while a side is held and
            /// shrinks three times as fast otherwise.
            /// </summary>
            public IObservable<float> Create(IObservable<VrController.VrButton> anyControllerAnyButton,
                CompositeDisposable map)
            {
                anyControllerAnyButton.Where(b => b == VrController.VrButton.Left || b == VrController.VrButton.Right)
                    .Subscribe(b =>
                    {
                        clockwiseRotation = b == VrController.VrButton.Left ? -1 : 1;
                        clockwiseRotationTime = 0;
                    }).AddTo(map);
                
                anyControllerAnyButton.Where(b => b == VrController.VrButton.None)
                    .Subscribe(btn =>
                    {
                        clockwiseRotation = 0;
                    }).AddTo(map);

                return Observable.EveryUpdate().Do(l =>
                {
                    if (clockwiseRotation != 0)
                    {
                        clockwiseRotationTime += Time.deltaTime;
                    }
                    else
                    {
                        clockwiseRotationTime -= Time.deltaTime * 3;
                    }
                }).Select(_ => Eval(1.5f, clockwiseRotationTime) * clockwiseRotation);
            }

            /// <summary>
            /// Lerp clamps time to 0..1, so speed ramps from 0 to maxSpeed over one second. Holding
            /// for 0.5 s gives 0.75, which is then multiplied by the direction.
            /// </summary>
            private static float Eval(float maxSpeed, float time)
            {
                return Mathf.Lerp(0, maxSpeed, time);
            }
        }

        private CompositeDisposable map;

        public GameObject rootObject;

        [Inject]
        private UltimateUiController ui;

        [SerializeField]
        private HintBehaviour hintBehaviour;

        /// <summary>
        /// Maps the controllers onto the tour: a trigger on the pointer's controller moves to the
        /// point it aims at, the DPad turns the view, and the rig root follows the spectator.
        /// </summary>
        public void Map(ITourObject tourObject)
        {
            // Clear disposes the earlier mapping's subscriptions but keeps the composite usable,
            // so one instance serves every Map call.
            map?.Clear();
            map = map ?? new CompositeDisposable();

            // Reuses an existing SpectatorAlign so that repeated Map calls keep a single one.
            var align = rootObject.GetComponent<SpectatorAlign>() ?? rootObject.AddComponent<SpectatorAlign>();
            align.target = tourObject.AttachablesContainer;

            shot.Subscribe(tourObject.RawPoint.OnNext).AddTo(map);

            // The speed is in degrees a frame; RotateSpectator turns RotFactor degrees per unit,
            // and a negative horizontal unit turns right.
            new AzimuthManipulation()
                .Create(Observable.Merge(leftCtrl.Button, rightCtrl.Button), map)
                .Where(speed => speed != 0f)
                .Subscribe(speed => tourObject.RotateSpectator.OnNext(new Vector2(-speed / SimpleRegularSpectator.RotFactor, 0f)))
                .AddTo(map);
        }

        public void UnMap()
        {
            map?.Clear();
            // Resetting the root to the origin and identity rotation leaves the rig unmoved until
            // the next Map.
            Destroy(rootObject.GetComponent<SpectatorAlign>());
            rootObject.transform.position = Vector3.zero;
            rootObject.transform.rotation = Quaternion.identity;
        }

        public void Start()
        {
            pointer.AttachTo(rightCtrl);

            // Only presses pass the Where filter, and the merged stream reports which controller
            // fired.
            Observable.Merge(leftCtrl.Trigger
                        .Where(x => x)
                        .Select(_ => leftCtrl),
                    rightCtrl.Trigger
                        .Where(x => x)
                        .Select(_ => rightCtrl))
                .Subscribe(ctrl =>
                {
                    if (pointer.IsAttachedTo(ctrl))
                    {
                        if (!pointer.IsOverUI())
                        {
                            // Point is the raycast position stored during the pointer's last
                            // LateUpdate.
                            shot.Execute(pointer.Point);
                        }
                    }
                    else
                    {
                        // A trigger on the other hand only moves the pointer; it does not shoot.
                        pointer.AttachTo(ctrl);
                    }
                });

            ui.state.Where(x => x == UltimateUiController.State.Play).Subscribe(
                any =>
                {
                    // A fresh composite for each Play entry holds that session's hint
                    // subscriptions.
                    var composite = new CompositeDisposable();

                    void ShowHintIfNecessary(HintableVrController ctrl)
                    {
                        // Controllers without a HintableVrController get no hint.
                        if (ctrl == null)
                        {
                            return;
                        }
                        
                        // Shows the hint once, when the controller first reports ready, then hides
                        // it after the controller's first input.
                        ctrl.ReadyToHint.Where(x => x).Take(1)
                            .Subscribe(ready =>
                            {
                                hintBehaviour.TryShow(ctrl.GetHintableTransform,
                                    ctrl.HandRole);

                                ctrl.AnyInput().Take(1)
                                    .Subscribe(_ =>
                                    {
                                        hintBehaviour.HideAll(ctrl.GetHintableTransform, ctrl.HandRole);
                                    }).AddTo(composite);
                            })
                            .AddTo(composite);
                    }

                    ShowHintIfNecessary(leftCtrl.GetComponent<HintableVrController>());
                    ShowHintIfNecessary(rightCtrl.GetComponent<HintableVrController>());

                    ui.state.Where(x => x == UltimateUiController.State.ToLobby)
                        .Take(1)
                        .Subscribe(a =>
                        {
                            // Leaving for the lobby drops pending hints, so a hint not yet shown
                            // will not appear later.
                            composite.Dispose();
                        });
                });
        }
    }
}
