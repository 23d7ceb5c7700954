/*
 * Asynchronous cache contract keyed by TR: awaitable, cancellable Get, awaitable Put with an
 * optional replace flag, and a synchronous Has check.
 */
using UniRx.Async;
using System.Threading;

namespace Domain.Contracts.Cache
{
    public interface ICache<in TR, T>
    {
        UniTask<T> Get(TR id, CancellationToken token = default);

        UniTask Put(TR id, T data, bool replace = false);

        bool Has(TR id);
    }
}
