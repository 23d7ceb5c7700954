using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.TourBuilder
{
	// Axis-Aligned Bounding Box
	public class Aabb
	{
		private Bounds _bounds;
		public Bounds Bounds => _bounds;

		/// <summary>
		/// Starts from a unit box at the mean center, so the result is at least one unit in size
		/// around that point even if inputs are smaller.
		/// </summary>
		public void Recalculate(Bounds[] bounds)
		{
			// среднее арифметическое центров
			var center = bounds.Aggregate(Vector3.zero, (current, bound) => current + bound.center) / bounds.Length;
			
			_bounds = new Bounds(center, Vector3.one);
			foreach (var bound in bounds)
			{
				_bounds.Encapsulate(bound);
			}
		}

		/// <summary>
		/// An empty list divides by zero, leaving a NaN center.
		/// </summary>
		public void Recalculate(List<Bounds> bounds)
		{
			// среднее арифметическое центров
			var center = bounds.Aggregate(Vector3.zero, (current, bound) => current + bound.center) / bounds.Count;
			
			_bounds = new Bounds(center, Vector3.one);

			foreach (var bound in bounds)
			{
				_bounds.Encapsulate(bound);
			}
		}

		/// <summary>
		/// Получить радиус сферы, описанной вокруг куба боудла
		/// </summary>
		public float GetRadiusOfCircumscribedSphere()
		{
			// Distance from center to max corner, half the box diagonal: a 2x2x2 box gives about
			// 1.73.
			return Vector3.Distance(_bounds.center, _bounds.max);
		}

		/// <summary>
		/// Получить позицию центра сферы, описанной вокруг куба боудла
		/// </summary>
		public Vector3 GetCenterOfCircumscribedSphere()
		{
			return _bounds.center;
		}
	}
}
