namespace Domain.Entities
{
    public enum TourPlayingStatus
    {
        /// <summary>
        /// The declaration order gives NotPlaying the value 0, so it is the default status.
        /// </summary>
        NotPlaying, Launching, Playing, Stoping,

        /// <summary>
        /// Before the first status is set.
        /// </summary>
        InTransition
    }
}
