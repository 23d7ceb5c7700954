/*
 * Turns one hand's controller input into reactive streams. Start registers press and release
 * callbacks that push true and false into Trigger and Grip, and picks a per-frame handler by
 * headset type. Update runs that handler to keep Button at the direction currently held. Oculus
 * directions come from the joystick with a deadzone and Vive directions from the D-pad buttons.
 * Any other headset leaves Button at None.
 */
using HTC.UnityPlugin.Vive;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace App.Gateways.VrStuff
{
    public class VrController : MonoBehaviour
    {
        public ReactiveCommand<bool> Trigger = new ReactiveCommand<bool>();
        public ReactiveCommand<bool> Grip = new ReactiveCommand<bool>();
        /// <summary>
        /// Holds the direction being held, or None when nothing is held. As a ReactiveProperty it
        /// notifies only on change, so the handlers can assign it every frame.
        /// </summary>
        public ReactiveProperty<VrButton> Button = new ReactiveProperty<VrButton>(VrButton.None);
        public HandRole handRole;
        

        public enum VrButton
        {
            Up,
            Down,
            Left,
            Right,
            None
        }

        void Start()
        {
            ViveInput.AddPressDown(handRole, ControllerButton.Trigger, () => { Trigger.Execute(true); });
            ViveInput.AddPressUp(handRole, ControllerButton.Trigger, () => { Trigger.Execute(false); });
            ViveInput.AddPressDown(handRole, ControllerButton.Grip, () => { Grip.Execute(true); });
            ViveInput.AddPressUp(handRole, ControllerButton.Grip, () => { Grip.Execute(false); });

            Button.Subscribe(val => { Debug.Log(Button.Value); });
            
            switch (TourLauncher.Vr.HardwareTypeChecker.Check())
            {
                case TourLauncher.Vr.HardwareTypeChecker.HardwareType.Oculus:
                    directionalButtonsHandle = HandleOculus;
                    break;
                
                case TourLauncher.Vr.HardwareTypeChecker.HardwareType.Vive:
                    directionalButtonsHandle = HandleVive;
                    break;
                
                default:
                    
                    directionalButtonsHandle = () =>
                    {
                        
                    };
                    break;
            }
        }

        /// <summary>
        /// Set in Start, which Unity runs before the first Update.
        /// </summary>
        private System.Action directionalButtonsHandle;

        public void Update()
        {
            directionalButtonsHandle();
        }
        
        #region DirectionalButtons
        
        /// <summary>
        /// Axis magnitude a stick must exceed to count as a direction, and must drop below on both
        /// axes to count as released.
        /// </summary>
        private const float Deadzone = 0.5f;

        private void HandleOculus()
        {
            // While None, the X axis is checked first, so a diagonal such as (0.8, 0.9) gives
            // Right.
            if (Button.Value == VrButton.None)
            {
                var val = GetXButton(ViveInput.GetAxis(handRole, ControllerAxis.JoystickX, false));
                if (val == VrButton.None)
                {
                    val = GetYButton(ViveInput.GetAxis(handRole, ControllerAxis.JoystickY, false));
                    Button.Value = val;
                    return;
                }

                Button.Value = val;
                return;
            }

            var x = ViveInput.GetAxis(handRole, ControllerAxis.JoystickX, false);
            var y = ViveInput.GetAxis(handRole, ControllerAxis.JoystickY, false);

            // A held direction stays even if the stick swings to another side, until both axes are
            // back under 0.5. For example, Right at x 0.7 stays Right when the stick moves to y
            // 0.8 with x 0.1.
            if (Mathf.Abs(x) < Deadzone && Mathf.Abs(y) < Deadzone)
            {
                Button.Value = VrButton.None;
            }
        }
        
        private void HandleVive()
        {
            if (Button.Value == VrButton.None)
            {
                // Only one new direction is taken per frame, in the order Up, Left, Right, Down.
                if (ViveInput.GetPressDown(handRole, ControllerButton.DPadUp))
                {
                    Button.Value = VrButton.Up;
                    return;
                }

                if (ViveInput.GetPressDown(handRole, ControllerButton.DPadLeft))
                {
                    Button.Value = VrButton.Left;
                    return;
                }

                if (ViveInput.GetPressDown(handRole, ControllerButton.DPadRight))
                {
                    Button.Value = VrButton.Right;
                    return;
                }

                if (ViveInput.GetPressDown(handRole, ControllerButton.DPadDown))
                {
                    Button.Value = VrButton.Down;
                };
            }
            else
            {
                // Releasing any D-pad direction clears the held one, not only the direction that
                // set it.
                if (ViveInput.GetPressUp(handRole, ControllerButton.DPadUp) 
                    || ViveInput.GetPressUp(handRole, ControllerButton.DPadLeft) 
                    || ViveInput.GetPressUp(handRole, ControllerButton.DPadRight)
                    || ViveInput.GetPressUp(handRole, ControllerButton.DPadDown)
                )
                {
                    Button.Value = VrButton.None;
                }
            }
        }

        private static VrButton GetXButton(float x)
        {
            // A magnitude at or under the deadzone counts as centred, so exactly 0.5 gives None.
            // Past it the sign picks the side, so -0.6 gives Left.
            if (Mathf.Abs(x) <= Deadzone)
            {
                return VrButton.None;
            }

            if (x <= 0f)
            {
                return VrButton.Left;
            }

            return VrButton.Right;
        }

        private static VrButton GetYButton(float y)
        {
            if (Mathf.Abs(y) <= Deadzone)
            {
                return VrButton.None;
            }

            if (y <= 0f)
            {
                return VrButton.Down;
            }
            
            return VrButton.Up;
        }
        #endregion
    }
}
