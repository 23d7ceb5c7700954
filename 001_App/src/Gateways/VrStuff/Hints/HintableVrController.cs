/*
 * Reports whether a controller's model can take hints by mirroring VrControllerModel.ready into
 * ReadyToHint while the component is enabled. It also exposes the model root and a one-shot input
 * stream for hint code.
 */
using HTC.UnityPlugin.Vive;
using UniRx;
using UnityEngine;

namespace App.Gateways.VrStuff.Hints
{
    [RequireComponent(typeof(VrController), typeof(VrControllerModel))]
    public class HintableVrController : MonoBehaviour
    {
        private VrController ctrl;
        private VrControllerModel model;
        public HandRole HandRole => ctrl.handRole;
        public ReactiveProperty<bool> ReadyToHint = new ReactiveProperty<bool>(false);
        private System.IDisposable modelReadyWaiter;

        void Awake()
        {
            ctrl = GetComponent<VrController>();
            model = GetComponent<VrControllerModel>();
            
            ReadyToHint.Subscribe(val => Debug.Log($"{ctrl.handRole} ready to hint : {val}"));
            
            // This subscription lasts for the object's whole life, so losing the model clears
            // ReadyToHint even while the component is disabled.
            model.ready.Where(x => !x).Subscribe(_ =>
            {
                ReadyToHint.Value = false;
            });
        }

        /// <summary>
        /// Null while there is no model; the HintBehaviour methods return at once when given a null
        /// transform.
        /// </summary>
        public Transform GetHintableTransform
        {
            get
            {
                if (model == null)
                {
                    return null;
                }

                if (model.modelRoot == null)
                {
                    return null;
                }

                return model.modelRoot.transform;
            }
        }

        private void OnEnable()
        {
            if (model.ready.Value)
            {
                ReadyToHint.Value = true;
            }

            // The waiter keeps firing on each later ready, not only once, until OnDisable disposes
            // it, so a model lost and loaded again while enabled is ready to hint again.
            modelReadyWaiter = model.ready.Where(x => x).Subscribe(_ =>
            {
                ReadyToHint.Value = true;
            });
        }

        public System.IObservable<Unit> AnyInput()
        {
            // Emits once and completes, on the first trigger or grip press or on a directional
            // change. Skip(1) drops the current value that Button replays on subscribe.
            return ctrl.Trigger.Where(x => x)
                .Merge(
                ctrl.Grip.Where(x => x), 
                ctrl.Button.Skip(1).Where(x => x != VrController.VrButton.None).Select(_ => true)
                ).Take(1).AsUnitObservable();
        }

        private void OnDisable()
        {
            // Cleared first so a disabled controller is never reported as ready.
            ReadyToHint.Value = false;
            modelReadyWaiter?.Dispose();
        }
    }
}
