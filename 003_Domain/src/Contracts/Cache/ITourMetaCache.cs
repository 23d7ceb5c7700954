/*
 * Caches raw tour metadata strings by tour id; writes are synchronous, reads awaitable and
 * cancellable.
 */
using UniRx.Async;
using System.Threading;

namespace Domain.Contracts.Cache
{
    public interface ITourMetaCache
    {
        UniTask<string> Get(int tourId, CancellationToken cancellationToken = default);
        void Put(int tourId, string raw);
    }
}
