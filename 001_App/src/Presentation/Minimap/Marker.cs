/*
 * Positions and rotates a minimap marker in its parent's anchored space, scaling each position by
 * a per-axis basis.
 */
using UnityEngine;

namespace App.Presentation.Minimap
{
	public class Marker : MonoBehaviour
	{
		private Vector2 basis = Vector2.one;
		private RectTransform selfTransform;

		private RectTransform SelfTransform
		{
			get
			{
				if (selfTransform != null)
				{
					return selfTransform;
				}

				selfTransform = (RectTransform) transform;
				return selfTransform;
			}
		}

		public Vector2 Position
		{
			// The value is multiplied component by component by basis before it is applied.
			set => SelfTransform.anchoredPosition = value * basis;
		}

		public float Rotation
		{
			set => SelfTransform.localRotation = Quaternion.Euler(0, 0, -value);
		}

		/// <summary>
		/// A new basis rescales the marker in place. With basis (2,2) and anchored (10,4), basis
		/// (4,4) moves it to (20,8). Near-zero bases are rejected.
		/// </summary>
		public void SetBasis(Vector2 value)
		{
			if (value.sqrMagnitude < Mathf.Epsilon)
			{
				Debug.LogError("Incorrect basis");
				return;
			}

			var oldPosition = SelfTransform.anchoredPosition / basis;
			basis = value;
			Position = oldPosition;
		}
	}
}
