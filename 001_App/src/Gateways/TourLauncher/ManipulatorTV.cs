/*
 * Turns mouse input into tour actions each frame. A ray from RayCamera through the cursor drives
 * the reticle, and left and right drags stream their pixel deltas. A left release without a drag
 * fires Shot at the ray's hit point. Wheel and the key helpers wrap Update as observables that
 * other code can subscribe to.
 */
using System;
using App.Gateways.TourLauncher.Reticle;
using App.Presentation;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace App.Gateways.TourLauncher
{
    public class ManipulatorTV : MonoBehaviour
    {
        /// <summary>
        /// Chooses whether physics queries may hit the back faces of triangles.
        /// </summary>
        public enum RaycastMode
        {
            Front,
            FrontBack
        }

        public Camera                                         RayCamera;
        public ReticleController                              reticleController;
        /// <summary>
        /// Fires with the world hit point of a left click that was not a drag and was not over UI.
        /// </summary>
        public ReactiveCommand<Vector3>                       Shot = new ReactiveCommand<Vector3>();
        public ReactiveCommand<Vector2>                       DeltaDragLmb = new ReactiveCommand<Vector2>();
        public ReactiveCommand<Vector2>                       DeltaDragRmb = new ReactiveCommand<Vector2>();

        /// <summary>
        /// This is compared with the squared pixel offset, so a value of 10 starts a drag once the
        /// cursor is more than about 3.2 pixels from the press point.
        /// </summary>
        [Tooltip("Порог сдвига курсора для срабатывания драга (в пикселях)")] public float DragThreshold = 10f;

        /// <summary>
        /// Scales the arrow keys' turning step, horizontally and vertically.
        /// </summary>
        public Vector2 sensitivity = Vector2.one;

        /// <summary>
        /// Assigned in Awake, so it is null before that; it emits the vertical scroll of each frame
        /// where the scroll is not zero.
        /// </summary>
        public IObservable<float> Wheel;

        private RaycastHit hit;

        // состояние
        private Vector3 lastPosLmb;
        private Vector3 lastPosRmb;
        private bool dragLmb;
        private bool dragRmb;

        /// <summary>
        /// Each call builds a new observable that emits once per frame while the key is pressed
        /// (KeyDown) or held (KeyHold).
        /// </summary>
        public IObservable<UniRx.Unit> KeyDown(KeyCode code) => this.UpdateAsObservable().Where(_ => Input.GetKeyDown(code)).AsUnitObservable();
        public IObservable<UniRx.Unit> KeyHold(KeyCode code) => this.UpdateAsObservable().Where(_ => Input.GetKey(code)).AsUnitObservable();

        private void Awake()
        {
            Wheel = this.UpdateAsObservable()
                .Select(_ => Input.mouseScrollDelta.y)
                .Where(value => value != 0);

            SetRaycastMode(RaycastMode.FrontBack);
        }

        public void SetRaycastMode(RaycastMode mode)
        {
            // Physics.queriesHitBackfaces is global, so this changes raycasts everywhere, not just
            // here; Awake sets FrontBack.
            Physics.queriesHitBackfaces = RaycastMode.FrontBack == mode;
        }

        private void Update()
        {
            HandleMouse();
        }

        private void HandleMouse()
        {
            if (RayCamera != null)
            {
                var r = RayCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(r, out hit, 2500f))
                {
                    reticleController.Handle(r, hit);
                }
                else
                {
                    reticleController.Deactivate();
                }
                
            }
            else
            {
                // Without a camera the hit is cleared, so a later click cannot shoot at an old
                // point.
                hit = default;
            }
            HandleLmb();
            HandleRmb();
        }

        private void HandleLmb()
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastPosLmb = Input.mousePosition;
            }

            if (Input.GetMouseButton(0))
            {
                var cur = Input.mousePosition;
                // Before a drag starts, the delta is measured from the press position. Once
                // dragging, lastPosLmb moves every frame, so each emitted delta covers one frame.
                var delta = cur - lastPosLmb;
                if (!dragLmb && delta.sqrMagnitude > DragThreshold)
                {
                    dragLmb = true;
                }

                if (dragLmb)
                {
                    DeltaDragLmb.Execute(delta);
                    lastPosLmb = cur;
                }
            }

            if (!Input.GetMouseButtonUp(0)) return;
            if (!dragLmb)
            {
                // A release without a drag counts as a click and shoots at this frame's raycast hit
                // point; a ray that hit nothing shoots nowhere.
                if (!IsOverUI() && hit.collider != null) Shot.Execute(hit.point);
            }

            // Reset on release, so the next press starts out as a possible click.
            dragLmb = false;
        }

        private void HandleRmb()
        {
            if (Input.GetMouseButtonDown(1))
            {
                lastPosRmb = Input.mousePosition;
            }

            if (Input.GetMouseButton(1))
            {
                var cur = Input.mousePosition;
                var delta = cur - lastPosRmb;
                if (!dragRmb && delta.sqrMagnitude > DragThreshold)
                {
                    dragRmb = true;
                }

                if (dragRmb)
                {
                    DeltaDragRmb.Execute(delta);
                    lastPosRmb = cur;
                }
            }

            if (!Input.GetMouseButtonUp(1)) return;
            // Right drags have no click action; a release only ends the drag.
            dragRmb = false;
        }

        private static bool IsOverUI() => EventSystem.current.IsPointerOverGameObject();
    }
}
