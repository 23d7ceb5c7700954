/*
 * Value pair linking one tour id to one cache record id.
 */
namespace Domain.Entities
{
    public struct TourCacheLink
    {
        public int    TourId        { get; set; }
        public string CacheRecordId { get; set; }
    }
}
