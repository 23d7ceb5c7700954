/*
 * Read-only tour description: all points, the id of the starting point and the initial view
 * rotation.
 */
using UnityEngine;

using Core.Utils.TourMetaDataDeserializing;
using Core.TourBuilder;

namespace Core
{
    public interface ITourDetailsProvider
    {
        TourPoint[] Points { get; }
        int StartPointId { get; }
        Quaternion InitialRotation { get; }
    }
}
