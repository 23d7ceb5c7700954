/*
 * Contract for loading a value of type T from a URI asynchronously, with optional cancellation.
 */
using System;
using System.Threading;

using UniRx.Async;

namespace Core.DefaultBehaviours
{
    public interface IAccessor<T>
    {
        UniTask<T> Get(Uri uri, CancellationToken cancellationToken = default);
    }
}
