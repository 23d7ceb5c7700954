/*
 * Mutable summary of a tour: id, title, preview and update time.
 */
using System;


namespace Domain.Entities
{

    public class TourBadge
    {
        public int      Id      { get; set; }
        public string   Title   { get; set; }
        public string   Preview { get; set; }
        public DateTime Updated { get; set; }

        /// <summary>
        /// Compares only the Updated timestamps, ignoring Id, Title and Preview; a null other
        /// throws.
        /// </summary>
        public bool IsUpdatedEquals(TourBadge other) => Updated.Equals(other.Updated);
    }
}
