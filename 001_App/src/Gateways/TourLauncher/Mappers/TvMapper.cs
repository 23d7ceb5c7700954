/*
 * Extension methods that turn ManipulatorTV input streams into commands on an ITourObject and keep
 * a minimap data source in step with the regular spectator. Map clears the shared
 * CompositeDisposable and adds every new subscription to it. Mapping a new tour therefore disposes
 * the previous wiring, and clearing tvMap ends it. Minimap positions are fractions of the tour
 * mesh bounds along x and z, and clicks are mapped back with the same frame.
 */
using System;
using System.Linq;
using App.Gateways.VrStuff;
using App.Presentation.Minimap;
using Core;
using Core.TourBuilder;
using Core.TourBuilder.Spectators;
using Core.TourModules.DollhouseModule;
using Core.TourModules.RegularModule;
using UniRx;
using UnityEngine;

namespace App.Gateways.TourLauncher.Mappers
{
	public static class TvMapper
	{
		/// <summary>
		/// Degrees per arrow-key press, before scaling by man.sensitivity.
		/// </summary>
		private const float keyRotationHorizontal = 5f;
		private const float keyRotationVertical = 5f;

		/// <summary>
		/// Wires the monitor's mouse and keys to the tour: a click moves to the nearest point, the
		/// left drag turns the view, the right drag pans and the wheel zooms the dollhouse, and the
		/// minimap follows and moves the spectator. All of it ends when tvMap is cleared.
		/// </summary>
		public static void Map(ITourObject tourObject, ManipulatorTV man, App.Presentation.MinimapDataSource minimapDataSource, ref CompositeDisposable tvMap)
		{
			// CompositeDisposable.Clear disposes every earlier subscription before new ones are
			// added.
			tvMap.Clear();
			// The regular module is dereferenced directly, while the dollhouse module below is
			// checked for null.
			var regularSpectator = tourObject.GetModule<RegularModule>().Spectator;

			man.Shot.Subscribe(tourObject.RawPoint.OnNext).AddTo(tvMap);
			man.DeltaDragLmb.Subscribe(tourObject.RotateSpectator.OnNext).AddTo(tvMap);
			man.Wheel.Subscribe(tourObject.Zoom.OnNext).AddTo(tvMap);

			man.WithMinimap(tourObject, minimapDataSource, regularSpectator, tvMap);
			man.WithKeyMovement(tourObject, regularSpectator, tvMap);

			var dollhouse = tourObject.GetModule<DollhouseModule>();
			if (dollhouse != null)
			{
				man.DeltaDragRmb.Subscribe(dollhouse.Pan.OnNext).AddTo(tvMap);
				man.WithDollhouse(dollhouse, tvMap);
			}
		}

		/// <summary>
		/// The minimap spans the tour model's bounds: their lower corner is its origin and their
		/// size its basis.
		/// </summary>
		private static (Vector3 start, Vector3 basis) MinimapFrame(ITourObject tourObject)
		{
			var bounds = tourObject.GetMeshBoundaries().Bounds;
			return (bounds.min, bounds.size);
		}


		public static void WithMinimap(this ManipulatorTV man, ITourObject tourObject, IMinimapDataSource minimapDataSource,
			SimpleRegularSpectator spectator, CompositeDisposable map)
		{
			// The frame is read once here, so later changes to the mesh bounds do not affect this
			// wiring.
			var (startPosition, basis) = MinimapFrame(tourObject);

			// Sets the marker from the spectator's current state right away.
			UpdateMinimapPositionToFloor(tourObject, minimapDataSource, spectator);

			// ObserveEveryValueChanged polls each frame and emits only when the value changes.
			tourObject.ObserveEveryValueChanged(t => t.CurrentTourPoint.Floor).Subscribe(floor =>
			{
				minimapDataSource.Floor.Value = floor;
			}).AddTo(map);

			spectator.ObserveEveryValueChanged(s => s.Position).Subscribe(vector3 =>
			{
				// Example: with bounds min (-5, 0, -10), size (10, 3, 20) and the spectator at (0,
				// 1, 0), the offset is (5, 1, 10) and the marker is (0.5, 0.5). A zero size on x
				// or z gives infinite or NaN marker values.
				var floorSpacePosition = vector3 - startPosition;

				var currentPlayerLocalPosition = new Vector2(floorSpacePosition.x / basis.x,
					floorSpacePosition.z / basis.z);

				minimapDataSource.MarkerPosition.Value = currentPlayerLocalPosition;
			}).AddTo(map);

			spectator.ObserveEveryValueChanged(s => s.Rotation).Subscribe(rot =>
			{
				// Only the yaw angle is shown on the marker.
				minimapDataSource.MarkerRotation.Value = rot.eulerAngles.y;
			}).AddTo(map);

			// This is the inverse of the marker mapping: a click at (0.5, 0.5) in the frame above
			// becomes world (x 0, z 0). It is paired with the current floor and sent to
			// RawPoint2D.
			minimapDataSource.Click
				.Select(vector2 => new Vector2(startPosition.x + vector2.x * basis.x,
										startPosition.z + vector2.y * basis.z))
				.Select(x => (v2: x, minimapDataSource.Floor.Value))
				.Subscribe(tourObject.RawPoint2D.OnNext)
				.AddTo(map);
		}

		private static void UpdateMinimapPositionToFloor(ITourObject tourObject, IMinimapDataSource minimapDataSource,
			SimpleRegularSpectator spectator)
		{
			// Uses the same frame and formula as the position subscription in WithMinimap.
			var (startPosition, basis) = MinimapFrame(tourObject);

			var floorSpacePosition = spectator.Position - startPosition;

			var currentPlayerLocalPosition = new Vector2(floorSpacePosition.x / basis.x,
				floorSpacePosition.z / basis.z);

			minimapDataSource.MarkerPosition.Value = currentPlayerLocalPosition;
			minimapDataSource.MarkerRotation.Value = spectator.Rotation.eulerAngles.y;
		}

		public static void WithDollhouse(this ManipulatorTV man, DollhouseModule dollhouseComponent, CompositeDisposable map)
		{
			// The raycast mode switches at the start of each transition: Front when returning to
			// regular view, FrontBack when entering the dollhouse.
			dollhouseComponent.TransactionState
				.Where(state => state == DollhouseModule.DollhouseModuleTransactionState.ToRegularBegin)
				.Subscribe(state => man.SetRaycastMode(ManipulatorTV.RaycastMode.Front)).AddTo(map);
			dollhouseComponent.TransactionState
				.Where(state => state == DollhouseModule.DollhouseModuleTransactionState.ToDollhouseBegin)
				.Subscribe(state => man.SetRaycastMode(ManipulatorTV.RaycastMode.FrontBack)).AddTo(map);
			
			// Return toggles between dollhouse and regular view based on IsInDollhouse at the time
			// of the press.
			man.KeyDown(KeyCode.Return).Subscribe(b => 
			{
				if (dollhouseComponent.IsInDollhouse)
				{
					dollhouseComponent.ToRegular();
				}
				else
				{
					dollhouseComponent.ToDollhouse();
				}
			}).AddTo(map);
		}

		public static void WithKeyMovement(this ManipulatorTV man, ITourObject tourObject, SimpleRegularSpectator regularSpectator,
			CompositeDisposable map)
		{
			// Each direction is rotated by the spectator's rotation at press time. The full 3D
			// vector is sent, so pitch tilts it as well.
			man.KeyDown(KeyCode.W).Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.forward)).AddTo(map);
			man.KeyDown(KeyCode.S).Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.back)).AddTo(map);
			man.KeyDown(KeyCode.A).Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.left)).AddTo(map);
			man.KeyDown(KeyCode.D).Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.right)).AddTo(map);

			// The four arrow streams merge into one stream of fixed steps. Right and left change
			// x, while up and down change y with the signs shown.
			Observable.Merge(new[]{man.KeyDown(KeyCode.RightArrow).Select(_ => new Vector2(keyRotationHorizontal, 0f)),
				man.KeyDown(KeyCode.LeftArrow).Select(_ => new Vector2(-keyRotationHorizontal, 0f)),
				man.KeyDown(KeyCode.UpArrow).Select(_ => new Vector2(0f, -keyRotationVertical)),
				man.KeyDown(KeyCode.DownArrow).Select(_ => new Vector2(0f, keyRotationVertical))
				})
				.Select(v => Vector2.Scale(v, man.sensitivity))
				.Where(v => v.sqrMagnitude > 0.0001)
				.Select(v =>
				{
					// Yaw is capped at 355 degrees per step and pitch at 35 degrees.
					var yaw = Mathf.Sign(v.x) * Mathf.Min(Mathf.Abs(v.x), 355f);
					var pitch = Mathf.Sign(v.y) * Mathf.Min(Mathf.Abs(v.y), 35f);

					// RotateSpectator takes drag units: dragging right turns left, dragging down
					// looks down.
					return new Vector2(-yaw, pitch) / SimpleRegularSpectator.RotFactor;
				})
				.Subscribe(tourObject.RotateSpectator.OnNext)
				.AddTo(map);

		}
	}
}
