/*
 * Drives an orbit camera around RotationAnchor, the point being orbited, and records its own place
 * as OrbitPosition. MoveSmoothlyToDollhouse sets the anchor to the sphere centre, asks
 * DollhouseCameraCalculator for an orbit point from the current pose, and tweens there facing the
 * anchor. Pan shifts the camera and the anchor together. RotateAroundOrigin turns freely about the
 * vertical axis, while pitch is held by the 20 and 60 degree limits. Zoom moves along the view
 * direction and stops approaching within 3 units. Every input method updates OrbitPosition
 * afterwards, so OrbitRotation and ZoomValue follow. MoveSmoothlyToRegular tweens to
 * RegularPosition with the pitch removed.
 */
using Core.TourBuilder.Spectators;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{ 
    public class SimpleDollhouseSpectator : BaseSpectator
    {
        private const float PanFactor = 0.01f;
        private const float RotFactor = 0.1f;
        private const float ZoomFactor = 0.4f;
        private const float ZoomNearLimit = 3f;
        private const float HighLimit = 60f;
        private const float LowLimit = 20f;
        private const float DefaultDollhouseAngle = 45f; //градусов;
        
        public Vector3 SphereCenter { get; set; }
        public float SphereRadius { get; set; }
        public float FieldOfView { get; set; }
        private Vector3 RotationAnchor { get; set; }
        private Vector3 OrbitPosition { get; set; }
        public Vector3 RegularPosition { get; set; }

        /// <summary>
        /// Always faces from the camera's orbit position toward the anchor.
        /// </summary>
        private Quaternion OrbitRotation => Quaternion.LookRotation(RotationAnchor - OrbitPosition);

        public float TransactionDuration { private get; set; }
        
        private float ZoomValue => Vector3.Distance(OrbitPosition, RotationAnchor);

        public void Set(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }

        public UniTask MoveSmoothlyToDollhouse()
        {
            RotationAnchor = SphereCenter;
            OrbitPosition = DollhouseCameraCalculator.GetDollhouseTargetPoint(
                transform.position,
                transform.forward,
                FieldOfView,
                DefaultDollhouseAngle,
                SphereCenter,
                SphereRadius);
            return TransformSmoothlyTo(OrbitPosition, OrbitRotation, TransactionDuration);
        }

        public UniTask MoveSmoothlyToRegular()
        {
            var eulerAngles = OrbitRotation.eulerAngles;
            // Only pitch is dropped; for example orbit angles (45, 90, 0) become (0, 90, 0), so
            // the viewer lands looking level in the same heading.
            var transformRotation = Quaternion.Euler(0,eulerAngles.y,eulerAngles.z);
            return TransformSmoothlyTo(RegularPosition, transformRotation, TransactionDuration);
        }

        public void Pan(Vector2 amount)
        {
            // Forward is flattened onto the ground plane, so panning while pitched down never
            // moves the camera up or down.
            var forwardProjection = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            var rightProjection = transform.right;
            // Input is reversed and scaled: amount (10, 0) gives 10 times -1 times 0.01, which
            // moves 0.1 units against the right axis.
            var translation = (forwardProjection * amount.y + rightProjection * amount.x) * -1f * PanFactor;
            var transformPosition = transform.position;
            transformPosition += translation;
            transform.position = transformPosition;
            // The anchor moves by the same offset, so later rotation orbits the panned centre.
            RotationAnchor += translation;
            OrbitPosition = transformPosition;
        }

        public void RotateAroundOrigin(Vector2 amount)
        {
            transform.RotateAround(RotationAnchor, Vector3.up, amount.x * RotFactor);

            // Pitch strictly between 20 and 60 may move either way. Below 20 it may only increase,
            // and above 60 only decrease. At exactly 20 or 60 none of the three cases match, so
            // pitch does not move.
            bool AllowUpDownRotation(float value, float acclr) =>
                value is > LowLimit and < HighLimit ||
                value is < LowLimit && acclr > 0 ||
                value is > HighLimit && acclr < 0;
            
            // The same negated value feeds both the check and the rotation, so the check sees the
            // real direction. Example: pitch 65 with amount.y 5 gives -5, which is allowed and
            // turns by -0.5 degrees.
            if (AllowUpDownRotation(transform.rotation.eulerAngles.x, amount.y * -1))
                transform.RotateAround(RotationAnchor, transform.right, amount.y * -1 * RotFactor);

            OrbitPosition = transform.position;
        }

        public void Zoom(float amount)
        {
            // Only moving closer is blocked, and only once within 3 units; backing out always
            // works. One step can still end inside the limit: at 3.5 units, amount 2 moves 0.8 to
            // 2.7.
            if (ZoomValue <= ZoomNearLimit && amount > 0)
                return; 
            
            // Moves along local forward by amount times 0.4.
            transform.Translate(Vector3.forward * (amount * ZoomFactor));
            OrbitPosition = transform.position;
        }
    }
}
