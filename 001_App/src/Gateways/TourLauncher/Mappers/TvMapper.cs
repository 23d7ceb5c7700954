using System;
using System.Linq;
using App.Gateways.VrStuff;
using App.Presentation.Minimap;
using Core;
using Core.TourBuilder;
using Core.TourBuilder.Managers.OperationHandler;
using Core.TourBuilder.Spectators;
using Core.TourModules.DollhouseModule;
using Core.TourModules.RegularModule;
using UniRx;
using UnityEngine;

namespace App.Gateways.TourLauncher.Mappers
{
	public static class TvMapper
	{
		private const float keyRotationHorizontal = 5f;
		private const float keyRotationVertical = 5f;


		/// <summary>
		/// Wires two ways: tour floor, position and heading drive the minimap, and minimap clicks
		/// move the player.
		/// </summary>
		public static void WithMinimap(this ManipulatorTV man, ITourObject tourObject, IMinimapDataSource minimapDataSource)
		{
			var startPosition = tourObject.ViewObject.transform.position;
			var basis = TransformHelper.GetBasis(tourObject);

			// Sets the marker at once, so it is correct before the first position change arrives.
			UpdateMinimapPositionToFloor(tourObject, minimapDataSource);

			tourObject.CurrentFloor.Subscribe(point =>
			{
				minimapDataSource.Floor.Value = point.Floor;
			});

			tourObject.Spectator.Position.Subscribe(vector3 =>
			{
				// Local position is the offset from the tour's start divided by the basis on x and
				// z; with basis (10, _, 20), an offset of (5, _, 10) gives (0.5, 0.5).
				var floorSpacePosition = vector3 - startPosition;

				var currentPlayerLocalPosition = new Vector2(floorSpacePosition.x / basis.x,
					floorSpacePosition.z / basis.z);

				minimapDataSource.MarkerPosition.Value = currentPlayerLocalPosition;
			});

			tourObject.Spectator.Rotation.Subscribe(rot =>
			{
				minimapDataSource.MarkerRotation.Value = rot.eulerAngles.y;
			});

			// The inverse mapping: start + local * basis, resolved to a tour point on the
			// minimap's current floor.
			minimapDataSource.Click
				.Select(vector2 => new Vector2(startPosition.x + vector2.x * basis.x,
										startPosition.z + vector2.y * basis.z))
				.Select(x => (v2: x, minimapDataSource.Floor.Value))
				.SelectMany(tourObject.PointResolver.Resolve)
				.Subscribe(tourObject.MoveToPoint);
		}

		private static void UpdateMinimapPositionToFloor(ITourObject tourObject, IMinimapDataSource minimapDataSource)
		{
			var startPosition = tourObject.ViewObject.transform.position;
			var basis = TransformHelper.GetBasis(tourObject);

			var floorSpacePosition = tourObject.Spectator.Position.Value - startPosition;

			var currentPlayerLocalPosition = new Vector2(floorSpacePosition.x / basis.x,
				floorSpacePosition.z / basis.z);

			minimapDataSource.MarkerPosition.Value = currentPlayerLocalPosition;
			minimapDataSource.MarkerRotation.Value = tourObject.Spectator.Rotation.Value.eulerAngles.y;
		}

		public static void WithDollhouse(this ManipulatorTV man, DollhouseModule dollhouseComponent)
		{
			// The dollhouse view hits from both sides; regular view hits the front only.
			dollhouseComponent.StateToRegular.Subscribe(state => man.SetRaycastMode(ManipulatorTV.RaycastMode.Front));
			dollhouseComponent.StateToDollhouse.Subscribe(state => man.SetRaycastMode(ManipulatorTV.RaycastMode.FrontBack));
			
			// Enter toggles between the dollhouse and regular views.
			man.EnterKeyDown.Subscribe(b => 
			{
				if (dollhouseComponent.IsInDollhouse)
				{
					dollhouseComponent.ToRegular();
				}
				else
				{
					dollhouseComponent.ToDollhouse();
				}
			});
		}

		public static void WithKeyMovement(this ManipulatorTV man, ITourObject tourObject, SimpleRegularSpectator regularSpectator)
		{
			man.WSDown.Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.forward));
			man.SSDown.Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.back));
			man.ASDown.Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.left));
			man.DSDown.Subscribe(_ => tourObject.MoveTowards.OnNext(regularSpectator.Rotation * Vector3.right));

			// Each arrow press is a fixed 5-degree step, scaled by the manipulator's sensitivity;
			// near-zero steps are dropped.
			Observable.Merge(new[]{man.RightArrow.Select(_ => new Vector2(keyRotationHorizontal, 0f)),
				man.LeftArrow.Select(_ => new Vector2(-keyRotationHorizontal, 0f)),
				man.UpArrow.Select(_ => new Vector2(0f, -keyRotationVertical)),
				man.DownArrow.Select(_ => new Vector2(0f, keyRotationVertical))
				})
				.Select(v => Vector2.Scale(v, man.sensitivity))
				.Where(v => v.sqrMagnitude > 0.0001)
				.Select(v =>
				{
					// Yaw is capped at 355 degrees per step; its sign is cast to int, which keeps
					// it at 1, -1 or 0.
					var amount = (int)Mathf.Sign(v.x) * Mathf.Min(Mathf.Abs(v.x), 355f);
					var rotateSpectator = SpectatorOperations.RotateOnAngles(regularSpectator, amount);
					var curRot = rotateSpectator.newSpectator.Rotation.Value;
					
					var newEuler = curRot.eulerAngles;

					// Pitch goes into the z euler angle, negated and capped at 35 degrees per
					// step.
					var nz = Mathf.Sign(v.y) * Mathf.Min(Mathf.Abs(v.y), 35f);
					newEuler.z = -nz;

					return (rotateSpectator, Quaternion.Euler(newEuler));
				})
				.Subscribe(v=>
				{
					v.Item1.setRotator.OnNext(v.Item2);
				});

		}
	}
}
