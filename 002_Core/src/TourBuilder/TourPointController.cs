/*
 * Holds the tour's points by id and the current point as a reactive property. It answers which
 * point to go to for a 2D floor position, a 3D position or a direction. Lookups read the current
 * point but never change it; callers set CurrentPoint themselves. Distances are compared as
 * squares, and the flat checks ignore height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Core.Utils.TourMetaDataDeserializing;
namespace Core.TourBuilder
{
    public class TourPointController
    {
        /// <summary>
        /// Horizontal distance at which a passway neighbour stops counting for direction picks; the
        /// closeness weight falls linearly to zero at this value.
        /// </summary>
        private const float maxWeightRange = 15f;
        public int PointsCount => Points.Count;
        private Dictionary<int, TourPoint> Points;
        public ReactiveProperty<TourPoint> CurrentPoint;
        public TourPointController(TourPoint[] points, int startPointId)
        {
            // ToDictionary throws on duplicate ids, and the indexer throws if the start id is not
            // among the points.
            Points = points.ToDictionary(point => point.Id);
            CurrentPoint = new ReactiveProperty<TourPoint>(Points[startPointId]);
        }

        /// <summary>
        /// Picks the nearest point on the given floor by horizontal distance, with the 2D y mapped
        /// to world z. First throws when no point is on that floor.
        /// </summary>
        public TourPoint FindNearestIndirectPoint(Vector2 flatPosition, int floor)
            => Points.Where(pair => pair.Value.Floor == floor)
                .Select(pair => (pair, sqrDist: SqrFlatDistance(flatPosition, pair.Value.Position)))
                .OrderBy(pair => pair.sqrDist)
                .First().pair.Value;

        public TourPoint FindNearestPoint(Vector3 position, bool checkPassways)
        {
            var current = CurrentPoint.Value;
            var currDist = SqrDistance(current.Position, position);
            // With checkPassways set, only points listed in the current point's passways are
            // candidates.
            var allowedPoints = checkPassways ? Points.Where(pair => current.Passways.Contains(pair.Value.Id)) : Points;
            try
            {
                // Takes the nearest candidate that is strictly closer to the position than the
                // current point. If none is closer, First throws and the catch returns the current
                // point. Example: the current point is at squared distance 9 and candidates are at
                // 4 and 16, so the one at 4 is chosen.
                var point = allowedPoints
                    .Select(pair => (pair.Value, sqrDist: SqrDistance(pair.Value.Position, position)))
                    .OrderBy(pair => pair.sqrDist)
                    .Where(pair => pair.sqrDist < currDist)
                    .First().Value;
                return point;
            }
            catch (Exception)
            {
                return current;
            }
        }


        public TourPoint FindNearestAlongTheVector(Vector3 direction)
        {
            TourPoint current = CurrentPoint.Value;

            // Only the current point's passway neighbours are candidates.
            var passwayPoints = Points
                .Where(pair => current.Passways.Contains(pair.Value.Id));
            Vector3 flatDirection = new Vector3(direction.x, 0, direction.z).normalized;

            // Worked case: a neighbour 6 units away straight along the direction has weight 0.6
            // and dot 1, so it scores 2.2. The same neighbour 60 degrees off the direction has dot
            // 0.5 and scores 1.7.
            var relativePoints = passwayPoints
                .Select(pair =>
                {
                    // used to the calculate Dot Product, which allows us to get the project magnitude of one vector to another
                    Vector3 flatPointShift = new Vector3(pair.Value.Position.x - current.Position.x, 0, pair.Value.Position.z - current.Position.z);
                    var dist = flatPointShift.magnitude;

                    // if so, the point is just too far away
                    if (dist >= maxWeightRange) return (pair.Value, -1f);

                    // closer points weigh more
                    var weight = 1 - dist / maxWeightRange;
                    var dot = Vector3.Dot(flatDirection, flatPointShift.normalized);

                    // less than 0.5, i.e. the point is too far away from the target vector
                    if (dot < 0.5f) return (pair.Value, -1f);

                    // else, weight + dot product value together show the point's suitability for the direction
                    return (pair.Value, weight * 2f + dot * 1f);
                }).OrderBy(tuple => tuple.Item2);

            // The sort is ascending, so Last holds the best score. Last throws when the current
            // point has no passway neighbours, and a best score of -1 keeps the current point.
            var res = relativePoints.Last();
            return res.Item2 < 0f ? current : res.Item1;
        }
        private static float SqrDistance(Vector3 a, Vector3 b)
        {
            var shift = a - b;
            // Squared distance avoids the square root, since only the ordering matters.
            return shift.x * shift.x + shift.y * shift.y + shift.z * shift.z;
        }
        private static float SqrFlatDistance(Vector2 flat, Vector3 point)
        {
            var dx = flat.x - point.x;
            // The 2D y is compared with world z, so the flat plane is x/z.
            var dz = flat.y - point.z;
            return dx * dx + dz * dz;
        }
    }
}
