/*
 * Builds and tears down the SteamVR render model for one hand's controller. It follows ViveRole
 * hand-role mapping. Mapping this hand to a device creates a fresh render model for that device
 * under modelParent, and unmapping destroys it. ready turns true once the new model has children,
 * and false whenever the model is destroyed.
 */
using System.Linq;
using HTC.UnityPlugin.Vive;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Valve.VR;

namespace App.Gateways.VrStuff
{
    /// <summary>
    /// Класс отвечающий за работу с моделью контроллера Vive.
    /// </summary>
    public class VrControllerModel : MonoBehaviour {
        // ======================================================================== //
        // Поля
        // ======================================================================== //

        // общедоступные поля
        public Transform modelParent;                   // родитель модели контроллера.
        public Shader shader;                           // шейдер контроллера.
        public HandRole handRole;
        public ReactiveProperty<bool> ready = new ReactiveProperty<bool>(false);
        
        // скрытые поля
        [HideInInspector]
        public GameObject modelRoot;                    // контейнер модели контроллера.
        /// <summary>
        /// Starts at 0, so the first mapping always builds a model, because modelRoot is still
        /// null.
        /// </summary>
        private uint mapRoleDeviceIndex;                // индес устройства.
        
        private void Awake()
        {
            // добавляем слушателей событий
            ViveRole.DefaultHandRoleHandler.MapRole += MapRole;
            ViveRole.DefaultHandRoleHandler.UnMapRole += UnMapRole;

            ready.Subscribe(value => { Debug.Log($"Модель {handRole} : {(value ? "READY" : "NOT READY")}"); });
        }

        private void OnDestroy()
        {
            // удаляем слушателей событий
            ViveRole.DefaultHandRoleHandler.MapRole -= MapRole;
            ViveRole.DefaultHandRoleHandler.UnMapRole -= UnMapRole;
        }

        // ======================================================================== //
        // Методы | Private
        // ======================================================================== //

        private void MapRole(HandRole role, uint index)
        {
            if (role != handRole)
            {
                return;
            }

            // Remapping to the same device while a model exists keeps it; any other mapping
            // replaces the model.
            if (index == mapRoleDeviceIndex && modelRoot != null)
            {
                return;
            }
            
            // сохраняем индекс устройства.
            mapRoleDeviceIndex = index;
            // Destroying first resets ready, so listeners see false before the new model is built.
            DestroyModel();
            CreateSteamVrModel((SteamVR_TrackedObject.EIndex) mapRoleDeviceIndex);
        }
        
        private void UnMapRole(HandRole role)
        {
            if (role != handRole)
            {
                return;
            }
            DestroyModel();
        }

        private void DestroyModel()
        {
            if (modelRoot == null)
            {
                return;
            }
            
            Destroy(modelRoot.gameObject);
            modelRoot = null;
            
            // Cleared after modelRoot is nulled, so the pending steps of CreateSteamVrModel stop
            // at their null checks.
            ready.Value = false;
        }

        // создание модели контроллера.
        private async void CreateSteamVrModel(SteamVR_TrackedObject.EIndex index)
        {
            // создаём модель контроллера.
            modelRoot = new GameObject("Model");

            // задаём родителя модели.
            modelRoot.transform.SetParent(modelParent, false);

            // объявляем и задаём модель.
            var renderModel = modelRoot.AddComponent<SteamVR_RenderModel>();

            // The device index from MapRole is cast straight to SteamVR's tracked-object index.
            renderModel.index = index;
            renderModel.shader = shader;

            // Each await lets MapRole or UnMapRole destroy the model in the meantime, so modelRoot
            // is checked again afterwards.
            await UniTask.Yield(PlayerLoopTiming.Update);

            if (modelRoot == null)
            {
                return;
            }
            
            modelRoot.gameObject.SetActive(false);
            
            await UniTask.Yield(PlayerLoopTiming.Update);

            if (modelRoot == null)
            {
                return;
            }
            
            modelRoot.gameObject.SetActive(true);

            // Polls childCount each frame; ready turns true on the first frame the model object
            // has any child, and Take(1) then ends the polling.
            modelRoot.ObserveEveryValueChanged(x => x.transform.childCount)
                .Where(x => x > 0)
                .Take(1)
                .Subscribe(childCount =>
                {
                    ready.Value = true;
                    Debug.Log($"ChildCount {childCount}");
                });
        }
    }
}
