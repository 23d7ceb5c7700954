/*
 * Turns pointer-down raycast hits on the minimap into normalized minimap coordinates and publishes
 * them on Click. The hit's world point is projected onto the image's right and up axes, then
 * divided by the image size scaled by canvasScale.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

namespace App.Presentation.Minimap.Input
{
	public class RaycastInput : MonoBehaviour, IMinimapInput
	{
		private readonly Subject<Vector2> click = new Subject<Vector2>();
		
		public IObservable<Vector2> Click => click;

		[SerializeField] private ObservablePointerDownTrigger trigger;
		[SerializeField] private Transform minimapImageTransform; // minimap image rect
		[SerializeField] private float canvasScale;

		/// <summary>
		/// This is the offset from the image's position along the image's own axes, so rotating the
		/// image does not skew the result.
		/// </summary>
		Vector2 GetLocalClickPosition(Vector3 position3D)
		{
			var pos = position3D - minimapImageTransform.position;
			var x = Vector3.Dot(pos, minimapImageTransform.right);
			var y = Vector3.Dot(pos, minimapImageTransform.up);
			return new Vector2(x, y);
		}

		Vector2 NormalizeLocal(Vector2 localClick)
		{
			return localClick / NormalizeVector2Factor;
		}

		/// <summary>
		/// Example: a 200x100 image with canvasScale 0.01 gives a factor of (2, 1), so a hit 1 unit
		/// right of the position maps to x 0.5.
		/// </summary>
		Vector2 NormalizeVector2Factor =>
			((RectTransform) minimapImageTransform).sizeDelta *
			canvasScale
			;

		private void Start()
		{
			trigger.OnPointerDownAsObservable()
				.Select(data => NormalizeLocal(GetLocalClickPosition(data.pointerPressRaycast.worldPosition)))
				.Subscribe(click)
				.AddTo(this);
		}
	}
}
