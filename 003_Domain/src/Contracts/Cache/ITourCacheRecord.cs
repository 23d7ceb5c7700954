/*
 * Contract storing TourStateRecord entries by tour id; Get returns a nullable record.
 */
namespace Domain.Contracts.Cache
{
    public interface ITourCacheRecord
    {
        void Remove(int tourId);
        void AddOrUpdate(int tourId, bool isOffline);
        
        TourStateRecord? Get(int tourId);
    }
}
