/*
 * Contract between the minimap view and the tour. It supplies floor textures in two sizes, a floor
 * dictionary keyed by id, reactive floor, marker position and marker rotation values, and a Click
 * command. TvMapper writes marker positions as fractions of the tour bounds and turns Click values
 * back into tour points.
 */
using System.Collections.Generic;
using System.Threading;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace App.Presentation.Minimap
{
	public interface IMinimapDataSource
	{
		UniTask<Texture2D> GetCurrentFloorTexture(MinimapImageType imageType, CancellationToken cancellationToken = default(CancellationToken));
		UniTask<Texture2D> GetTexture(int floorId, MinimapImageType imageType, CancellationToken cancellationToken = default(CancellationToken));
		Dictionary<int, string> Floors { get; }
		ReactiveProperty<int> Floor { get; }
		ReactiveProperty<Vector2> MarkerPosition { get; }
		ReactiveProperty<float> MarkerRotation { get; }
		ReactiveCommand<Vector2> Click { get; }
	}
}
