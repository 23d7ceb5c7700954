/*
 * Contract linking integer tour ids to string cache record ids: single and bunch Link and Unlink,
 * UnlinkAll per tour, a per-record LinkCount, and a tour's linked CacheRecord values.
 */
using System.Collections.Generic;
using Domain.Entities;

namespace Domain.Contracts.Cache
{
    public interface ICacheLinker
    {
        void Link(int tourId, string recordId);
        int  LinkCount(string recordId);
        
        void LinkBunch(int tourId, IEnumerable<string> recordIds);
        
        void Unlink(int tourId, string recordId);
        void UnlinkAll(int tourId);
        void UnlinkBunch(int tourId, IEnumerable<string> recordIds);

        IEnumerable<CacheRecord> GetLinkedRecords(int tourId);
    }
}
