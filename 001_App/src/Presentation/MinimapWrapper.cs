/*
 * Drives the minimap view from whichever data source is assigned. Each source's marker position,
 * rotation and floor are bound to the marker and the view. Floor changes and Expand/Fold size
 * switches all go through one texture sync. A load counter lets only the latest load update the
 * view, and the container is hidden when no image exists.
 */
using System;
using App.Presentation.Minimap;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Zenject;

namespace App.Presentation
{
    public class MinimapWrapper : MonoBehaviour
    {
        [NonSerialized] public ReactiveProperty<IMinimapDataSource> DataSource = new ReactiveProperty<IMinimapDataSource>();
        [NonSerialized] public readonly ReactiveCommand Expand = new ReactiveCommand();
        [NonSerialized] public readonly ReactiveCommand Fold = new ReactiveCommand();
        [NonSerialized] public readonly ReactiveCommand Open = new ReactiveCommand();
        [NonSerialized] public readonly ReactiveCommand Close = new ReactiveCommand();

        [SerializeField] private Marker marker;
        [SerializeField] private MinimapView view;
        [SerializeField] protected GameObject minimapViewContainer;
        [SerializeField] protected FloorSelector floorSelector;

        /// <summary>
        /// Image size requested from the data source; Expand and Fold switch it before resyncing.
        /// </summary>
        protected MinimapImageType type;

        private readonly CompositeDisposable sourceSubscriptions = new CompositeDisposable();

        /// <summary>
        /// Counts the texture loads started, so only the latest one sets the view.
        /// </summary>
        private int textureLoads;

        private void Awake()
        {
            Expand.Subscribe(unit =>
            {
                type = MinimapImageType.Large;
                SyncMinimapTexture();
            });

            Fold.Subscribe(unit =>
            {
                type = MinimapImageType.Small;
                SyncMinimapTexture();
            });

            // Each new source gets its own subscriptions; those made for an earlier source are
            // disposed first.
            DataSource
                .Where(source => source != null)
                .Subscribe(source =>
                {
                    sourceSubscriptions.Clear();
                    DataSource.Value.MarkerPosition.Subscribe(v2 => { marker.Position = v2; }).AddTo(sourceSubscriptions);
                    DataSource.Value.MarkerRotation.Subscribe(q => { marker.Rotation = q; }).AddTo(sourceSubscriptions);
                    // Floor is a ReactiveProperty, so this subscription fires at once with the
                    // current floor and loads the new source's image straight away.
                    DataSource.Value.Floor.Subscribe(i =>
                    {
                        SyncMinimapTexture();
                    }).AddTo(sourceSubscriptions);

                    floorSelector.SetFloors(DataSource.Value.Floors);
                });

            // Writing to the source's Floor triggers the floor subscription above. A source must
            // already be assigned before the selector is used.
            floorSelector.DidSelect.Subscribe((i) => { DataSource.Value.Floor.Value = i; });
        }

        protected virtual async UniTask<bool> SyncMinimapTexture()
        {
            // Example: loads 1 and 2 start in that order; if load 1 finishes after load 2, its
            // token 1 no longer equals the counter's 2, so its texture is dropped.
            var load = ++textureLoads;
            var texture = await LoadCurrentFloorTexture();
            // A later floor or size change has started its own load, which shows its image.
            if (load != textureLoads)
            {
                return false;
            }

            if (texture == null)
            {
                minimapViewContainer.SetActive(false);
                return false;
            }

            minimapViewContainer.SetActive(true);
            view.SetTexture(texture);
            // The marker basis is set from the view size after the new texture is applied, so
            // marker positions follow the image just shown.
            marker.SetBasis(view.Size);

            return true;
        }

        private async UniTask<Texture2D> LoadCurrentFloorTexture()
        {
            // Returns null, which hides the container, when no source has been assigned yet.
            if (DataSource == null || !DataSource.HasValue || DataSource.Value == null)
            {
                return null;
            }

            return await DataSource.Value.GetCurrentFloorTexture(type);
        }
    }
}
