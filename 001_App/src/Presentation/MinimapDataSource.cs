/*
 * Adapts tour metadata to the minimap's data-source interface. It holds the current floor as a
 * reactive property, seeded from the start point's floor, and a floor id to title map. Floor
 * images are loaded through the injected loader function, using the large or small image URI of
 * the requested floor.
 */
using System.Collections.Generic;
using System.Linq;
using App.Presentation.Minimap;
using Core.Utils.TourMetaDataDeserializing;
using UniRx;
using UniRx.Async;
using UnityEngine;
using System;
using System.Threading;

namespace App.Presentation
{
    public class MinimapDataSource : IMinimapDataSource
    {
        private readonly TourMetaData meta;
        private Func<Uri, CancellationToken, UniTask<Texture2D>> getTexture;

        public ReactiveProperty<int> Floor { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<Vector2> MarkerPosition { get; } = new ReactiveProperty<Vector2>();
        public ReactiveProperty<float> MarkerRotation { get; } = new ReactiveProperty<float>();
        public ReactiveCommand<Vector2> Click { get; } = new ReactiveCommand<Vector2>();

        public MinimapDataSource(
            TourMetaData meta,
            Func<Uri, CancellationToken, UniTask<Texture2D>> getTexture
        )
        {
            this.meta = meta;
            this.getTexture = getTexture;

            // Floors without a title fall back to their id as text; for example, floor 2 with a
            // null title is listed as "2".
            Floors = meta.Floor.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.Title ?? pair.Key.ToString()
            );

            // The start point's floor becomes the initial value, which subscribers to Floor
            // receive when they subscribe.
            Floor.Value = meta.Points[meta.StartTourPointId].FloorId;
        }

        public UniTask<Texture2D> GetCurrentFloorTexture(
            MinimapImageType imageType,
            CancellationToken cancellationToken = default
        )
        {
            return GetTexture(Floor.Value, imageType, cancellationToken);
        }

        public async UniTask<Texture2D> GetTexture(
            int floorId,
            MinimapImageType imageType,
            CancellationToken cancellationToken = default
        )
        {
            // Returns null instead of throwing when the floor id is unknown or the floor has no
            // image of the requested size. Otherwise the URI and token go unchanged to the
            // injected loader.
            if (!meta.Floor.ContainsKey(floorId)) return null;

            var floorMeta = meta.Floor[floorId];
            var uri = imageType == MinimapImageType.Large ? floorMeta.BigImage : floorMeta.SmallImage;

            if (uri == null) return null;
            return await getTexture(uri, cancellationToken);
        }

        public Dictionary<int, string> Floors { get; }
    }
}
