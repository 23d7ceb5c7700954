/*
 * Synchronous store of CacheRecord entries under string keys, tied to a domain Uri; Get returns a
 * nullable record.
 */
using System;
using Domain.Entities;

namespace Domain.Contracts.Cache
{
    public interface ICacheDatabase
    {
        Uri Domain { get; }

        CacheRecord? Get(string recordKey);
        bool Has(string key);

        void Put(CacheRecord record);
        void Remove(string recordId);
    }
}
