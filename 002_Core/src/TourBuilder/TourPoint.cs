/*
 * Data for one tour point: its pose, id, Passways array, floor and title, plus a map of audio
 * options per clip that AudioModule reads when the point is reached.
 */
using System.Collections.Generic;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;

namespace Core.TourBuilder
{
    public struct TourPoint
    {
        public readonly Quaternion Rotation;
        public readonly Vector3 Position;
        public readonly int Id;
        public readonly int[] Passways;
        public readonly int Floor;
        public readonly string Title;
        /// <summary>
        /// Keyed by clip name. A null value means the clip keeps its library options, and a
        /// non-null value overrides them field by field.
        /// </summary>
        public Dictionary<string, TourAudioOptions?> AudioOptions;
        public bool HasAudio => AudioOptions != null && AudioOptions.Count > 0;

        public TourPoint(Quaternion rot, 
            Vector3 pos, 
            int id, 
            int[] passways,
            int floor, 
            string title,
            Dictionary<string, TourAudioOptions?> audioOptions = null)
        {
            Rotation = rot;
            Position = pos;
            Id = id;
            Passways = passways;
            Floor = floor;
            Title = title;
            AudioOptions = audioOptions;
        }

        public override string ToString()
        {
            // Passways, Title and the audio options are left out of the text.
            return $"{nameof(TourPoint)}" +
                   $"{{ {nameof(Id)} = {Id}, " +
                   $"{nameof(Position)} = {Position}, {nameof(Rotation)} = {Rotation}, " +
                   $"{nameof(Floor)} = {Floor} }}";
        }
    }
}
