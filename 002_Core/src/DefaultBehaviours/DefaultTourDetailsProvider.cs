/*
 * Builds the tour details once from metadata. Each metadata point, keyed by id, becomes a
 * TourPoint, and the start point id and initial rotation are copied unchanged. None of these
 * values change after construction.
 */
using System.Linq;

using UnityEngine;

using Core.Utils.TourMetaDataDeserializing;

using Core.TourBuilder;

namespace Core.DefaultBehaviours
{
    public class DefaultTourDetailsProvider : ITourDetailsProvider
    {
        public TourPoint[] Points { get; }
        public int StartPointId { get; }
        public Quaternion InitialRotation { get; }
        public DefaultTourDetailsProvider(TourMetaData meta)
        {
            Points = MetaPointsToTourPoints(meta);
            StartPointId = meta.StartTourPointId;
            InitialRotation = meta.StartTourPointRotation;
        }
        private static TourPoint[] MetaPointsToTourPoints(TourMetaData meta)
        {
            // The array follows the enumeration order of meta.Points, and each dictionary key
            // becomes the point's id.
            return meta.Points.Select(
                pair => new TourPoint(
                    pair.Value.Rotation,
                    pair.Value.Position,
                    pair.Key,
                    pair.Value.Passways.Value,
                    pair.Value.FloorId,
                    pair.Value.Title,
                    pair.Value.Audio))
                .ToArray();
        }
    }
}
